using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// XMLの署名するインターフェースです。
	/// </summary>
	public interface EbXMLSignatureGenerator
	{
		/// <summary>
		/// 署名を行います。
		/// </summary>
		/// <param name="argSignData">平記情報</param>
		/// <param name="argSignPin">パスワード</param>
		/// <returns>署名作成された情報</returns>
		EbXMLSignature GenerateSignature(byte[] argSignData, string argSignPin);

		/// <summary>
		/// 署名を行います。
		/// </summary>
		/// <param name="argSignData">平記情報</param>
		/// <param name="argSignPin">パスワード</param>
		/// <param name="argId">ID</param>
		/// <returns>署名作成された情報</returns>
		EbXMLSignature GenerateSignature(byte[] argSignData, String argSignPin, string argId);

		/// <summary>
		/// KeyName に生値を使用する場合のパース方法の切り替えを行います。<br/>
		/// </summary>
		/// <param name="argUseDefaultNamespace">使用する場合true</param>
		void SetUseDefaultNamespace(bool argUseDefaultNamespace);
	}
}

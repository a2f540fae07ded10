namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EBIDで使うXML関連の機能を提供するインターフェースです。
	/// </summary>
	public interface EbXMLUsefulEncryptionKit
	{

		/// <summary>
		/// アルゴリズム情報に関するインスタンスを作成します。
		/// </summary>
		/// <returns>アルゴリズム情報</returns>
		EbAlgorithmUtils CreateAlgorithmUtils();

		/// <summary>
		/// 暗号化に関するインスタンスを作成します。
		/// </summary>
		/// <returns>暗号化</returns>
		EbEncryptionUtils CreateEncryptionUtils();

		/// <summary>
		/// 署名を行うインスタンスを作成します。
		/// </summary>
		/// <returns>署名作成に関するもの</returns>
		EbCryptoMessageSyntax CreateCryptoMessageSyntax(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils);
	}
}

using System;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// 証明書検証を行うインターフェースを定義した。<br/>
	/// </summary>
	public interface EbVerifyCert
	{
		/// <summary>
		/// 証明書の検証を行います。
		/// </summary>
		/// <param name="argCert">検証する証明書</param>
		/// <returns>証明書の有効性チェック</returns>
		bool VerifyCert(X509Certificate2 argCert);

		/// <summary>
		/// 証明書の検証を行います。
		/// </summary>
		/// <param name="argCert">検証する証明書</param>
		/// <param name="argCaCert">ルート証明書</param>
		/// <param name="argEncryptionUtils">暗号化ユーティリティ</param>
		/// <param name="argAlgorithmUtils">アルゴリズムユーティリティ</param>
		/// <param name="argDate">比較日</param>
		/// <returns>証明書の有効性チェック</returns>
		bool VerifyCert(X509Certificate2 argCert, X509Certificate2 argCaCert, EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils, DateTime argDate);
	}
}

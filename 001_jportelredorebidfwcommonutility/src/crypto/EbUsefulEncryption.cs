using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EBIDで使う暗号関連の機能を提供するインターフェースです。
	/// </summary>
	public interface EbUsefulEncryption
	{
		/// <summary>
		/// パスワードを指定します。
		/// </summary>
		/// <param name="argPin">パスワード</param>
		void SetPin(string argPin);

		/// <summary>
		/// 暗号化ユーティリティから生成されたコンポーネントへのリファレンスを取得します。
		/// </summary>
		/// <returns>暗号化ユーティリティ</returns>
		EbEncryptionUtils GetEncryptionUtils();

		/// <summary>
		/// 暗号メッセージシンタックス化実装へのリファレンスを取得します。
		/// </summary>
		/// <returns>暗号メッセージシンタックス化実装</returns>
		EbCryptoMessageSyntax GetCryptoMessageSyntax();

		/// <summary>
		/// 署名を作ります。
		/// </summary>
		/// <param name="argTargetData">平記情報</param>
		/// <returns>作成された署名</returns>
		byte[] Sign(byte[] argTargetData);

		/// <summary>
		/// 証明書を取得します。
		/// </summary>
		/// <returns>取得された証明書</returns>
		byte[] GetCertificate();

		/// <summary>
		/// 共通鍵を復号します。
		/// </summary>
		/// <param name="argSecretKeyBytes">暗号化された共通鍵</param>
		/// <returns>復号された共通鍵</returns>
		byte[] RestoreSymmetricKey(byte[] argSecretKeyBytes);

		/// <summary>
		/// 共通鍵を復号します。
		/// </summary>
		/// <param name="argSecretKey">秘密鍵</param>
		/// <param name="argXmlString">暗号化された共通鍵</param>
		/// <returns>復号された共通鍵</returns>
		byte[] RestoreSymmetricKey(byte[] argSecretKey,
								   string argXmlString);

		/// <summary>
		/// データを暗号化します。
		/// </summary>
		/// <param name="argDataBytes">平記情報</param>
		/// <param name="argSecretKey">共通鍵</param>
		/// <param name="argXmlString">初期ベクター値</param>
		/// <returns>暗号化された情報</returns>
		byte[] Encrypt(byte[] argDataBytes,
					   byte[] argSecretKey,
					   string argXmlString);

		/// <summary>
		/// Digestの情報を取得します。
		/// </summary>
		/// <param name="argTargetData">対象情報</param>
		/// <returns>Digest</returns>
		EbMessageDigest GetDigest2(byte[] argTargetData);

		/// <summary>
		/// Digestの情報を取得します。
		/// </summary>
		/// <param name="argTargetData">対象情報</param>
		/// <param name="argXmlString">アルゴリズムの型を指定したXML文字列</param>
		/// <returns>Digest</returns>
		EbMessageDigest GetDigest2(byte[] argTargetData,
										 string argXmlString);

		/// <summary>
		/// 署名の正誤判定を行います。
		/// </summary>
		/// <param name="argPlainData">平記情報</param>
		/// <param name="argSignedBytes">署名</param>
		/// <param name="argSenderCert">送信者証明書</param>
		/// <returns>正誤判定</returns>
		bool Verify(byte[] argPlainData,
					byte[] argSignedBytes,
					byte[] argSenderCert);

		/// <summary>
		/// 証明書が有効かどうかを判定します。
		/// </summary>
		/// <param name="argCert">判定する証明書</param>
		/// <returns>正誤判定</returns>
		bool VerifyCert(byte[] argCert);
	}
}

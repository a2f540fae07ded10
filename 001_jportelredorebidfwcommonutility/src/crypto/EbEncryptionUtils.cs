using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EBIDで使うコンポーネントを定義したインターフェースです。
	/// </summary>
	public interface EbEncryptionUtils
	{

		/// <summary>
		/// 署名を作成します。
		/// </summary>
		/// <param name="argData">平記情報データ</param>
		/// <param name="argPin">パスワード記憶媒体の初期パスワード</param>
		/// <param name="argSlot">パスワード記憶媒体のスロット番号</param>
		/// <param name="argAlgorithm">署名に使用する署名アルゴリズム</param>
		/// <returns>署名データ</returns>
		byte[] Sign(byte[] argData,
					string argPin,
					int argSlot,
					string argAlgorithm);

		/// <summary>
		/// 署名を検証します。
		/// </summary>
		/// <param name="argDataBytes">平記情報データ</param>
		/// <param name="argSignedBytes">署名</param>
		/// <param name="argAlgorithm">署名に使用した署名アルゴリズム</param>
		/// <param name="argSenderCert">送信者証明書（決済センターにて送信確認する際に使用）</param>
		/// <returns>検証結果</returns>
		bool Verify(byte[] argDataBytes,
					byte[] argSignedBytes,
					string argAlgorithm,
					byte[] argSenderCert);

		/// <summary>
		/// 暗号化を行います。
		/// </summary>
		/// <param name="argDataBytes">暗号化する情報</param>
		/// <param name="argKey">暗号化に使用する共通鍵</param>
		/// <param name="argAlgorithm">暗号化アルゴリズム</param>
		/// <returns>暗号化された情報</returns>
		byte[] Encrypt(byte[] argDataBytes,
					   byte[] argKey,
					   string argAlgorithm);

		/// <summary>
		/// 暗号化を行います。
		/// </summary>
		/// <param name="argDataBytes">暗号化する情報</param>
		/// <param name="argKey">暗号化に使用する共通鍵</param>
		/// <param name="argIV">暗号化アルゴリズムに使用する初期ベクター値</param>
		/// <param name="argAlgorithm">暗号化アルゴリズム</param>
		/// <returns>暗号化された情報</returns>
		byte[] Encrypt(byte[] argDataBytes,
					   byte[] argKey,
					   byte[] argIV,
					   string argAlgorithm);

		/// <summary>
		/// 復号を行います。
		/// </summary>
		/// <param name="argEncryptedBytes">暗号化されている情報</param>
		/// <param name="argKey">暗号作成で使用した秘密鍵</param>
		/// <param name="argAlgorithm">暗号アルゴリズム</param>
		/// <returns>復号した元情報</returns>
		byte[] Decrypt(byte[] argEncryptedBytes,
					   byte[] argKey,
					   string argAlgorithm);

		/// <summary>
		/// 復号を行います。
		/// </summary>
		/// <param name="argEncryptedBytes">暗号化されている情報</param>
		/// <param name="argKey">暗号作成で使用した秘密鍵</param>
		/// <param name="argIV">暗号アルゴリズムに使用する初期ベクター値</param>
		/// <param name="argAlgorithm">暗号アルゴリズム</param>
		/// <returns>復号した元情報</returns>
		byte[] Decrypt(byte[] argEncryptedBytes,
					   byte[] argKey,
					   byte[] argIV,
					   string argAlgorithm);

		/// <summary>
		/// 指定された暗号方式で使用する共通鍵を作成します。
		/// </summary>
		/// <param name="argAlgorithm">暗号アルゴリズム</param>
		/// <returns>作成された共通鍵</returns>
		byte[] GetSymmetricKey(string argAlgorithm);

		/// <summary>
		/// 指定された暗号方式で使用する共通鍵を作成します。
		/// </summary>
		/// <param name="argAlgorithm">暗号アルゴリズム</param>
		/// <param name="argKeySize">鍵のサイズ（ビット）</param>
		/// <returns>作成された共通鍵</returns>
		byte[] GetSymmetricKey(string argAlgorithm, int argKeySize);

		/// <summary>
		/// ハッシュ値を作ります。
		/// </summary>
		/// <param name="argDataBytes">元情報</param>
		/// <param name="argAlgorithm">ハッシュアルゴリズム</param>
		/// <returns>作成されたハッシュ値</returns>
		byte[] GetDigest(byte[] argDataBytes,
						 string argAlgorithm);

		/// <summary>
		/// 証明書の認証を行います
		/// </summary>
		/// <param name="argCert">認証する証明書</param>
		/// <param name="argUrlPoint">CRL取得時に使用する接続先</param>
		/// <returns>認証結果</returns>
		bool VerifyCert(byte[] argCert, string argUrlPoint);

		/// <summary>
		/// 指定されたデバイスから証明書を取り出します。
		/// </summary>
		/// <param name="argPin">パスワード記憶媒体の初期パスワード</param>
		/// <param name="argSlot">パスワード記憶媒体のスロット番号</param>
		/// <returns>証明書</returns>
		byte[] GetCertificate(string argPin, int argSlot);

		/// <summary>
		/// 暗号ユーティリティのバージョンを取得します。
		/// </summary>
		/// <returns>Version Number</returns>
		int GetVersion();
	}
}

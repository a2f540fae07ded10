using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EBIDのデータを操作するユーティリティクラスに使用するメソッドを定義したインターフェースです。
	/// </summary>
	public interface EbCryptoMessageSyntax
	{
		/// <summary>
		/// パスワードを指定します。
		/// </summary>
		/// <param name="argPin">パスワード</param>
		void SetPin(string argPin);

		/// <summary>
		/// 暗号化処理の初期化を行います。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、共通鍵の生成は行いません。</b><br/>
		/// メモリの負荷軽減のため、暗号化実行後、自動的に共通鍵の情報は破棄されます。<br/>
		/// </summary>
		/// <param name="argTargetData">暗号化するデータ</param>
		/// <param name="argPublicKey">公開鍵</param>
		void InitEncrypt(byte[] argTargetData, PublicKey argPublicKey);
		/// <summary>
		/// 暗号化処理の初期化を行います。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、共通鍵の生成は行いません。</b><br/>
		/// メモリの負荷軽減のため、暗号化実行後、自動的に共通鍵の情報は破棄されます。<br/>
		/// </summary>
		/// <param name="argTargetData">暗号化するデータ</param>
		/// <param name="argPublicKey">公開鍵</param>
		void InitEncrypt(byte[] argTargetData, byte[] argPublicKey);
		/// <summary>
		/// 暗号化処理の初期化を行います。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、共通鍵の生成は行いません。</b><br/>
		/// メモリの負荷軽減のため、暗号化実行後、自動的に共通鍵の情報は破棄されます。<br/>
		/// </summary>
		/// <param name="argTargetData">暗号化するデータ</param>
		/// <param name="argPublicKey">公開鍵</param>
		/// <param name="argCreateSecretKey">共通鍵生成フラグ</param>
		void InitEncrypt(byte[] argTargetData, PublicKey argPublicKey, bool argCreateSecretKey);
		/// <summary>
		/// 暗号化処理の初期化を行います。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、共通鍵の生成は行いません。</b><br/>
		/// メモリの負荷軽減のため、暗号化実行後、自動的に共通鍵の情報は破棄されます。<br/>
		/// </summary>
		/// <param name="argTargetData">暗号化するデータ</param>
		/// <param name="argPublicKey">公開鍵</param>
		/// <param name="argCreateSecretKey">共通鍵生成フラグ</param>
		void InitEncrypt(byte[] argTargetData, byte[] argPublicKey, bool argCreateSecretKey);

		/// <summary>
		/// 暗号化データを取得します。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、共通鍵の暗号化は行いません。</b><br/>
		/// </summary>
		/// <returns>暗号化データ</returns>
		byte[] GetEncryptedData();

		/// <summary>
		/// 暗号化されたデータを復号して返却します。
		/// </summary>
		/// <param name="argEncryptedData">暗号化されたデータ</param>
		/// <param name="argSecretKey">共通鍵</param>
		/// <returns>復号されたデータ</returns>
		byte[] RestoreEncryptedData(byte[] argEncryptedData, CommonKey argSecretKey);

		/// <summary>
		/// 共通鍵暗号化情報を取得します。<br/>
		/// <b>argCreateSecretKeyでfalseを指定した場合、nullを返却します。</b>
		/// </summary>
		/// <returns>共通鍵暗号化情報</returns>
		byte[] GetEncryptedKeyInfo();

		/// <summary>
		/// 共通鍵暗号化情報を復号して返却します。
		/// </summary>
		/// <param name="argEncryptedKeyInfo">共通鍵暗号化情報</param>
		/// <returns>復号された共通鍵情報</returns>
		byte[] RestoreKeyInfo(byte[] argEncryptedKeyInfo);

		/// <summary>
		/// 署名対象のデータを指定して署名処理を初期化します。
		/// </summary>
		/// <param name="argTargetData">署名対象のデータ</param>
		void InitSign(byte[] argTargetData);

		/// <summary>
		/// 署名データを取得するメソッド
		/// </summary>
		/// <returns>署名データ</returns>
		byte[] GetSignedData();

		/// <summary>
		/// 複数署名データを取得する メソッド
		/// </summary>
		/// <returns>複数署名データ</returns>
		byte[] GetMultiSignedData();

		/// <summary>
		/// 署名データを検証する メソッド
		/// </summary>
		/// <param name="argSignedData">署名データ。</param>
		/// <param name="argSenderCert">送信者証明書。</param>
		/// <returns>検証の結果。</returns>
		bool VerifySignedData(byte[] argSignedData, byte[] argSenderCert);

		/// <summary>
		/// 署名を解除するメソッド
		/// </summary>
		/// <returns>署名を解除された結果値</returns>
		byte[] RestoreSignedData();

		/// <summary>
		/// 原署名データを取得するメソッドです。
		/// </summary>
		/// <param name="argId">ID</param>
		/// <returns>署名データ</returns>
		byte[] GetOriginalSignedData(string argId);

		/// <summary>
		/// 原署名データの検証を行うメソッドです。
		/// </summary>
		/// <param name="argSignedData">検証対象の署名データ</param>
		/// <param name="argSenderCert">送信者証明書</param>
		/// <returns>検証の正誤</returns>
		bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert);

		/// <summary>
		/// 原署名データの署名を解除するメソッドです。
		/// </summary>
		/// <returns>署名を解除されたデータ</returns>
		byte[] RestoreOriginalSignedData();

		/// <summary>
		/// 原署名データのIDを取得するメソッドです。
		/// </summary>
		/// <returns>原署名ID</returns>
		string GetOriginalSignedDataId();

		/// <summary>
		/// 署名データを検証する メソッド
		/// </summary>
		/// <param name="argSignedData">署名データ。</param>
		/// <param name="argSenderCert">送信者証明書。</param>
		/// <param name="argVerifyCert">証明書確認フラグ</param>
		/// <returns>検証の結果。</returns>
		bool VerifySignedData(byte[] argSignedData, byte[] argSenderCert, bool argVerifyCert);

		/// <summary>
		/// 原署名データの検証を行うメソッドです。<br/>
		/// </summary>
		/// <param name="argSignedData">検証対象の署名データ</param>
		/// <param name="argSenderCert">送信者証明書</param>
		/// <param name="argVerifyCert">証明書確認フラグ</param>
		/// <returns>検証の正誤</returns>
		bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert, bool argVerifyCert);
		
		/// <summary>
		/// KeyName に生値を使用する場合のパース方法の切り替えを行います。<br/>
		/// </summary>
		/// <param name="argUseDefaultNamespace">使用する場合true</param>
		void SetUseDefaultNamespace(bool argUseDefaultNamespace);
	}
}

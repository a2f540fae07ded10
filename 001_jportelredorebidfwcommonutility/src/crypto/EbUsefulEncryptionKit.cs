namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EBIDで使う暗号関連の機能を提供するクラス機構を初期化して生成します。
	/// </summary>
	public interface EbUsefulEncryptionKit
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
		/// 暗号メッセージ化するインスタンスを作成します。
		/// </summary>
		/// <returns>暗号メッセージ化</returns>
		EbCryptoMessageSyntax CreateCryptoMessageSyntax(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils);
	}
}

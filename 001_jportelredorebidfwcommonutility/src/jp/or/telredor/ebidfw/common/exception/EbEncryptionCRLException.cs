using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 証明書が証明書失効リストに登録されていることを伝える例外クラスです。
	/// </summary>
	public class EbEncryptionCRLException : Exception
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbEncryptionCRLException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

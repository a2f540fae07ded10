using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 暗号デバイス（ICカード）へのログインに失敗したことを伝える例外クラスです。
	/// </summary>
	public class EbEncryptionLoginFailedException : Exception
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		/// <param name="argCause">原因となった例外クラス</param>
		public EbEncryptionLoginFailedException(string argMessage, Exception argCause)
			: base(argMessage, argCause)
		{
		}
	}
}

using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 暗号処理で発生した問題を伝える例外クラスです。
	/// </summary>
	public class EbEncryptionException : Exception
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		/// <param name="argCause">原因となった例外クラス</param>
		public EbEncryptionException(string argMessage, Exception argCause)
			: base(argMessage, argCause)
		{
		}
	}
}

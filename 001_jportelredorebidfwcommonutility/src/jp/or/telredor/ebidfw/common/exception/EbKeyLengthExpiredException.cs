using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 鍵長の利用期間が過ぎたことを伝える例外クラスです。
	/// </summary>
	public class EbKeyLengthExpiredException : Org.BouncyCastle.Security.NoSuchAlgorithmException
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbKeyLengthExpiredException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

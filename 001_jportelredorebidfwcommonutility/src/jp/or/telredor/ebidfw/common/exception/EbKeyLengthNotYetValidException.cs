using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 鍵長がまだ利用期間に入っていないことを伝える例外クラスです。
	/// </summary>
	public class EbKeyLengthNotYetValidException : Org.BouncyCastle.Security.NoSuchAlgorithmException
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbKeyLengthNotYetValidException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

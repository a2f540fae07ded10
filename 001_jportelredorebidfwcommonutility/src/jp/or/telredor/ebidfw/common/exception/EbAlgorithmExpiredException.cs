using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 暗号アルゴリズムの利用期間が過ぎたことを伝える例外クラスです。
	/// </summary>
	public class EbAlgorithmExpiredException : Org.BouncyCastle.Security.NoSuchAlgorithmException
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbAlgorithmExpiredException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 暗号アルゴリズムがまだ利用期間に入っていないことを伝える例外クラスです。
	/// </summary>
	public class EbAlgorithmNotYetValidException : Org.BouncyCastle.Security.NoSuchAlgorithmException
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbAlgorithmNotYetValidException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

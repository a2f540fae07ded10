using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 証明書の操作に失敗したことを伝える例外クラスです。
	/// </summary>
	public class CertificateException : Exception
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public CertificateException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

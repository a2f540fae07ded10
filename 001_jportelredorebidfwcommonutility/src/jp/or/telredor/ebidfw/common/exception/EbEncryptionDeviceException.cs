using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 暗号デバイス（ICカード）が使用できないことを伝える例外クラスです。
	/// </summary>
	public class EbEncryptionDeviceException : Exception
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EbEncryptionDeviceException(string argMessage)
			: base(argMessage)
		{
		}
	}
}

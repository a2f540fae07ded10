using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// エンコード/デコード実装時にエンコード/デコード処理中に発生した問題をクライアントに伝えるコンポーネント例外クラスです。
	/// </summary>
	public class EncoderException : ExceptionUtil
	{
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public EncoderException()
			: base()
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argCode">コード</param>
		public EncoderException(int argCode)
			: this("", argCode)
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		public EncoderException(string argMessage)
			: this(argMessage, -1)
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		/// <param name="argCode">コード</param>
		public EncoderException(string argMessage, int argCode)
			: this(argMessage, argCode, null)
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		/// <param name="argCause">原因となった例外クラス</param>
		public EncoderException(string argMessage, Exception argCause)
			: this(argMessage, -1, argCause)
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argMessage">メッセージ</param>
		/// <param name="argCode">コード</param>
		/// <param name="argCause">原因となった例外クラス</param>
		public EncoderException(string argMessage, int argCode, Exception argCause)
			: base(argMessage, argCause)
		{
			// Only the code is set here; the identifier stays null, so GetIdentifier returns an
			// empty string for every encoder exception.
			this.errorCode = argCode;
			
		}
		
	}
}

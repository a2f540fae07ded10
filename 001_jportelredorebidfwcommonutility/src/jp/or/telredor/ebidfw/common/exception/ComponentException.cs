using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// コンポーネント系で発生した例外の情報を格納し、依頼元に通知するコンポーネント例外クラスです。
	/// </summary>
	public class ComponentException : ExceptionUtil
	{
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public ComponentException()
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argReason">コンポーネント例外の原因名</param>
		/// <param name="argIdentifier">コンポーネント例外の特定名</param>
		/// <param name="argErrorCode">コンポーネント例外のエラーコード</param>
		public ComponentException(string argReason, String argIdentifier, int argErrorCode) : base(argReason)
		{
			// The identifier and code are kept alongside the reason so GetMessage can print them
			// as "identifier.code"; a null identifier prints as empty.
			this.identifier = argIdentifier;
			this.errorCode = argErrorCode;
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argReason">コンポーネント例外の原因名</param>
		/// <param name="argIdentifier">コンポーネント例外の特定名</param>
		/// <param name="argErrorCode">コンポーネント例外のエラーコード</param>
		/// <param name="argDetail">詳細例外</param>
		public ComponentException(string argReason, String argIdentifier, int argErrorCode, Exception argDetail) : base(argReason, argDetail)
		{
			this.identifier = argIdentifier;
			this.errorCode = argErrorCode;
		}

		/// <summary>
		/// コンポーネント例外の情報を文字列で返却します。
		/// </summary>
		public override string ToString()
		{
			// Returns the formatted "type: identifier.code: message" line instead of the default
			// exception text with stack trace.
			return this.GetMessage();
		}
		
		
	}
}

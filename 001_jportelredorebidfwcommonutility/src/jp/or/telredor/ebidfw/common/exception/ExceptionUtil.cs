using System;
using System.Reflection;
using System.Text;
using log4net;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 業務アプリケーション共通の例外取り扱い機能を提供する基底クラスです。
	/// </summary>
	public abstract class ExceptionUtil : Exception
	{
		protected string identifier;
		/// <summary>
		/// Stays -1 when a constructor does not set a code, so -1 marks "no code given".
		/// </summary>
		protected int errorCode = -1;
		
		internal ILog logger = LogManager.GetLogger(Assembly.GetExecutingAssembly().FullName);

		/// <summary>
		/// デフォルトコンストラクタです。
		/// </summary>
		public ExceptionUtil() : base(){}

		/// <summary>
		/// Exception Util クラス のインスタンスを初期化します。
		/// </summary>
		/// <param name="message">メッセージ。</param>
		/// <param name="cause">内部例外。</param>
		public ExceptionUtil(string message, Exception cause)
			: base(message, cause)
		{
		}
		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="msg">メッセージ</param>
		public ExceptionUtil(string msg) : base(msg){}

		/// <summary>
		/// 原因名を取得します。
		/// </summary>
		/// <returns>原因名</returns>
		public string GetReason()
		{
			return this.Message;
		}

		/// <summary>
		/// 特定名を取得します。
		/// </summary>
		/// <returns>特定名</returns>
		public string GetIdentifier()
		{
			// Never returns null, so callers and GetMessage can use the result directly.
			return (identifier != null ? identifier : "");
		}

		/// <summary>
		/// エラーコードを取得します。
		/// </summary>
		/// <returns>エラーコード</returns>
		public int GetErrorCode()
		{
			return this.errorCode;
		}

		/// <summary>
		/// 詳細例外を取得します。
		/// </summary>
		/// <returns>詳細例外</returns>
		public Exception GetCause()
		{
			return this.GetDetailException();
		}

		/// <summary>
		/// 詳細例外を取得します。
		/// </summary>
		/// <returns>詳細例外</returns>
		public Exception GetDetailException()
		{
			return InnerException;
		}

		/// <summary>
		/// 例外情報を文字列で取得します。
		/// </summary>
		public virtual string GetMessage()
		{
			StringBuilder buf = new StringBuilder();
			buf.Append(GetType().FullName);
			buf.Append(": ");
			buf.Append(GetIdentifier());
			buf.Append(".");
			buf.Append(errorCode);
			buf.Append(": ");
			// Example: identifier "ResourceBundleDataAccess", code 1 and reason "Missing resource
			// bundle (ebid)" give "type: ResourceBundleDataAccess.1: Missing resource bundle
			// (ebid)".
			if (Message != null)
			{
				buf.Append(this.Message);
			}
			// Only the inner exception's type name is appended, not its message.
			if (InnerException != null)
			{
				buf.Append("; nested exception is: \n\t");
				buf.Append(InnerException.GetType().FullName);
			}
			return buf.ToString();
		}

		/// <summary>
		/// 例外情報をログへ出力します。
		/// </summary>
		public void PrintStackTrace()
		{
			// Passing this as the exception lets log4net write the stack trace next to the
			// formatted message.
			this.logger.Error(GetMessage(), this);
		}
	}
}

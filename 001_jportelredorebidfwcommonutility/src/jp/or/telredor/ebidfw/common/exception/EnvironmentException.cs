/*
 * Exception for failures while reading environment or resource settings, carrying a reason
 * message, an identifier and an integer error code in fields inherited from ExceptionUtil. The
 * static codes are plain readonly ints, and the constructors store whichever code the caller
 * passes without checking it against them.
 */
using System;

namespace jp.or.telredor.ebidfw.common.exception
{

	/// <summary>
	/// 環境情報系の処理で、一般的な例外です。環境ファイルやリソースファイルが見つからない場合や、
	/// 読み込みに失敗した場合などを表す環境情報管理例外です。
	/// </summary>
	public class EnvironmentException : ExceptionUtil
	{
		/// <summary>
		/// Codes 0 to 3 cover setting-reading failures; EbResourceBundleDataAccess uses
		/// ErrorNeedParameterUndefinedOrInvalid when the ebid bundle cannot be loaded.
		/// </summary>
		public static readonly int ErrorUnknown = 0;
		public static readonly int ErrorNeedParameterUndefinedOrInvalid = 1;
		public static readonly int ErrorAtEnvironmentInfoReading = 2;
		public static readonly int ErrorAtGroupInfoReading = 3;
		
		
		public static readonly int ErrorRemoteException = 100;
		public static readonly int ErrorCreateException = 101;
		public static readonly int ErrorComponentException = 102;

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		public EnvironmentException()
		{
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argReason">環境管理例外の原因名</param>
		/// <param name="argIdentifier">環境管理例外の特定名</param>
		/// <param name="argErrorCode">環境管理例外のエラーコード</param>
		public EnvironmentException(string argReason, string argIdentifier, int argErrorCode) : base(argReason)
		{
			this.identifier = argIdentifier;
			this.errorCode = argErrorCode;
		}

		/// <summary>
		/// コンストラクタです。
		/// </summary>
		/// <param name="argReason">環境管理例外の原因名</param>
		/// <param name="argIdentifier">環境管理例外の特定名</param>
		/// <param name="argErrorCode">環境管理例外のエラーコード</param>
		/// <param name="argDetail">詳細例外</param>
		public EnvironmentException(string argReason, string argIdentifier, int argErrorCode, Exception argDetail) : base(argReason, argDetail)
		{
			// argDetail becomes InnerException through the base constructor, so GetMessage appends
			// its type name.
			this.identifier = argIdentifier;
			this.errorCode = argErrorCode;
		}
		
	}
}

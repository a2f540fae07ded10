/*
 * Reads environment settings from a resource bundle named ebid, decoded as Shift_JIS, and answers
 * key lookups from it. The constructor loads the bundle once. If loading throws
 * ArgumentNullException, the bundle is left null and the failure is only logged, so the object is
 * still created. Both lookups then treat a null bundle or a MissingManifestResourceException as
 * not found, returning null or the caller's default.
 */
using System;
using System.Reflection;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.environment;
using log4net;

namespace jp.or.telredor.ebidcore.common.utility.environment
{
	public class EbResourceBundleDataAccess : ResourceBundleDataAccess
	{
		private static readonly ILog logger = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// コンストラクタです。<br/>
		/// リソースバンドル 'ebid' を読み込みます。
		/// </summary>
		public EbResourceBundleDataAccess()
		{
			try
			{
				try
				{
					this.resourceBundle = new ResourceBundle("ebid", System.Text.Encoding.GetEncoding("shift_jis"));
				}
				catch (ArgumentNullException e)
				{
					this.resourceBundle = null;
					// The wrapped exception is thrown only to be caught by the outer handler
					// below, so it is logged instead of reaching the caller.
					throw new EnvironmentException("Missing resource bundle (ebid)", "ResourceBundleDataAccess", EnvironmentException.ErrorNeedParameterUndefinedOrInvalid, e);
				}
			}
			catch (EnvironmentException e)
			{
				logger.Error(e);
			}

		}

		/// <summary>
		/// 環境情報(キーと値のペア)を、指定したキーで検索し、値を返却します。
		/// 値(パラメータ)が見つからない場合、nullを返却します。
		/// </summary>
		/// <param name="argKey">キー</param>
		/// <returns>環境情報値</returns>
		override public string GetEnvironment(string argKey)
		{
			if(this.resourceBundle == null)
			{
				return null;
			}
			try
			{
				return this.resourceBundle.GetString(argKey, false);
			}
			catch(System.Resources.MissingManifestResourceException)
			{
				return null;
			}
		}

		/// <summary>
		/// 環境情報(キーと値のペア)を、指定したキーで検索し、値を返却します。
		/// 値(パラメータ)が見つからない場合、デフォルト値を返却します。
		/// </summary>
		/// <param name="argKey">キー</param>
		/// <param name="argDefaultValue">値が見つからない場合"null"の替わりに返却される文字列</param>
		/// <returns>環境情報値</returns>
		override public string GetEnvironment(string argKey, string argDefaultValue)
		{
			if(this.resourceBundle == null)
			{
				return argDefaultValue;
			}
			try
			{
				// A found value is returned as is; only a null bundle or a missing resource falls
				// back to argDefaultValue.
				return this.resourceBundle.GetString(argKey, false);
			}
			catch(System.Resources.MissingManifestResourceException)
			{
				return argDefaultValue;
			}
		}
	}
}

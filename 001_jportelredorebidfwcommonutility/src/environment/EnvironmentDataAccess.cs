namespace jp.or.telredor.ebidfw.common.utility.environment
{
	/// <summary>
	/// 環境情報の取得を行うインターフェースです。
	/// </summary>
	public interface EnvironmentDataAccess
	{
		/// <summary>
		/// 環境情報(キーと値のペア)を、指定したキーで検索し、値を返却します。
		/// 値(パラメータ)が見つからない場合、nullを返却します。
		/// </summary>
		/// <param name="argKey">キー</param>
		/// <returns>環境情報値</returns>
		string GetEnvironment(string argKey);

		/// <summary>
		/// 環境情報(キーと値のペア)を、指定したキーで検索し、値を返却します。
		/// 値(パラメータ)が見つからない場合、デフォルト値を返却します。
		/// </summary>
		/// <param name="argKey">キー</param>
		/// <param name="argDefaultValue">値が見つからない場合"null"の替わりに返却される文字列</param>
		/// <returns>環境情報値</returns>
		string GetEnvironment(string argKey, string argDefaultValue);
	}
}

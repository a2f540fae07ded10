using jp.or.telredor.ebidfw.common.utility.environment;

namespace jp.or.telredor.ebidfw.common.utility.environment {

	/// <summary>
	///	[部 品 名]  スレッド静的データアクセスクラス
	/// 
	///  [概  要]  スレッドスタティックの機能クラス
	///	            
	/// </summary>
	public class ThreadStaticDataAccess {
		/// <summary>
		/// Each thread has its own value, null until set on that thread, and it must be set before
		/// a bundle that depends on the cache path is loaded.
		/// </summary>
		[System.ThreadStatic]
		private static string localCacheCodeBase;
		/// <summary> キャッシュのコードベース（スレッド毎）</summary>
		public static string CacheCodeBase {
			get{
				return localCacheCodeBase;
			}
			set{
				localCacheCodeBase = value;
			}
		}
	}
}

using jp.or.telredor.ebidfw.common.utility.environment;
using jp.or.telredor.ebidfw.common.exception;
using System.Resources;
using System;

namespace jp.or.telredor.ebidfw.common.utility.environment {

	/// <summary>
	/// [部 品 名]  リソースバンドル環境データアクセスクラス
	/// 
	///  [概  要]  リソースバンドルから環境データを取得するクラス
	///	            
	/// </summary>
	public class ResourceBundleDataAccess
		: EnvironmentDataAccess
	{
		/// <summary> リソースバンドル</summary>
		internal ResourceBundle resourceBundle = null;

		/// <summary> コンストラクタ </summary>
		///		   
		/// <label>ResourceBundleDataAccessの初期化。</label>
		internal ResourceBundleDataAccess()
		{
		}

		/// <summary> コンストラクタ </summary>
		///		   
		/// <label>ベースネームで指定されたリソースバンドルを読み込む。
		/// ベースネーム例 「プールネーム.system.component.environment.system1」
		/// </label>
		/// <param name="argBaseName">ベースネーム例 "プールネーム.system.component.environment.system1"</param>
		public ResourceBundleDataAccess(string argBaseName)
		{
			Load(argBaseName);
		}

		/// <summary> 指定されたキーに対応する環境データを取得する </summary>
		///		   
		/// <label>引数argKeyの文字列から環境データを検索して返す。
		/// 環境データが存在しない場合はnullを返す。
		/// </label>
		/// <param name="argKey">環境データの検索に使用するキー文字列</param>
		/// <returns>環境データ</returns>
		public virtual string GetEnvironment(string argKey)
		{
			string ret = null;

			// When the bundle is null, for example after the internal constructor, null is
			// returned for every key.
			if(resourceBundle == null) {
				return ret;
			}

			try{
				// GetString unescapes the value by default.
				ret = resourceBundle.GetString(argKey);
			}catch(MissingManifestResourceException){
			}
			return ret;
		}

		/// <summary> 指定されたキーに対応する環境データを取得する </summary>
		///		   
		/// <label>引数argKeyの文字列から環境データを検索して返す。
		/// 環境データが存在しない場合は引数argDefaultValueの値を返す。
		/// </label>
		/// <param name="argKey">環境データの検索に使用するキー文字列</param>
		/// <param name="argDefaultValue">環境データが見つからない場合に使用するデフォルト値</param>
		/// <returns>環境データ</returns>
		public virtual string GetEnvironment(string argKey, string argDefaultValue)
		{
			// The default is used only when the key is missing; a key that is present with an
			// empty value returns the empty value.
			string ret = argDefaultValue;

			if(resourceBundle == null) {
				return ret;
			}

			try{
				ret = resourceBundle.GetString(argKey);
			}catch(MissingManifestResourceException){
			}
			return ret;
		}

		/// <summary> リソースバンドルをロードする </summary>
		///		   
		/// <param name="argBaseName">ベースネーム</param>
		internal void Load(string argBaseName)
		{
			try{
				resourceBundle = new ResourceBundle(argBaseName);
			}catch(ArgumentNullException e){
				// The field is cleared so that a failed load leaves no earlier bundle in use.
				resourceBundle = null;
				throw new EnvironmentException("Missing resource bundle (" + argBaseName + ")", "ResourceBundleDataAccess", 1, e);
			}
		}
	}
}

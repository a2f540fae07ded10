/*
 * Loads a Java-style properties file into a string dictionary. Four candidate locations are tried
 * in turn, and the first existing file is read. Each path getter stores its result in the shared
 * fileName field, and FindBundle reads that field, so a getter must be the last one called before
 * FindBundle. Lines of the form key=value are split at the first '='. Surrounding quotes are
 * removed, and GetString returns a value optionally passed through Regex.Unescape. A missing file,
 * or a missing key on lookup, raises an exception.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace jp.or.telredor.ebidfw.common.utility.environment
{
	/// <summary>
	///	[部     品]  リソースバンドルクラス
	///
	/// [概     要]  このクラスは該当環境のリソースバンドルを取得する。
	///            
	/// </summary>
	public class ResourceBundle
	{
		/// <summary>
		/// Appended to the base name in every candidate path.
		/// </summary>
		private static readonly string PropertiesExtend = ".properties";
		private Dictionary<string, string> listProperties;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="baseName">ベース名</param>
		public ResourceBundle(string baseName) 
			: this(baseName, null)
		{
		}

		/// <summary>
		/// Overwritten by each path getter as a side effect. After construction it holds the path
		/// that was loaded.
		/// </summary>
		private string fileName = "";
		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="baseName">ベース名</param>
		/// <param name="encoding">エンコードタイプ</param>
		public ResourceBundle(string baseName, Encoding encoding)
		{
			// Rejected here, before any path is built from the base name.
			if(baseName == null) {
				throw new ArgumentNullException("ベース名が null です。");
			}

			BundleImpl(baseName, encoding);
		}

		/// <summary> キーに対応する値を取得する </summary>
		///		   
		/// <param name="key">キー</param>
		/// <returns>各キーの値</returns>
		public string GetString(string key)
		{
			return GetString(key, true);
		}

		/// <summary> キーに対応する値を取得する(アンチエスケープをするか設定を行う) </summary>
		///		   
		/// <param name="key">キー</param>
		/// <param name="useUnescape">アンチエスケープする場合は true、しない場合は false</param>
		/// <returns>各キーの値</returns>
		public string GetString(string key, bool useUnescape)
		{
			string value = "";
			// Lookup uses the dictionary's default string comparer, so keys match exactly and
			// case-sensitively.
			if(listProperties.ContainsKey(key)) {
				if(useUnescape) {
					try{
						// Turns escapes such as \t or \n into their characters. If Regex.Unescape
						// rejects the text, the raw stored value is returned instead.
						value = Regex.Unescape(listProperties[key]);
					}catch(ArgumentException){
						value = listProperties[key];
					}
				}else{
					value = listProperties[key];
				}
				return value;
			} else {
				// ResourceBundleDataAccess.GetEnvironment catches this exception and returns null
				// or its default value instead.
				throw new MissingManifestResourceException("キー名（" + key + "）が存在しておりません。");		
			}
		}

		/// <summary> 対応するすべてのキー値を返却する </summary>
		///		   
		/// <returns>キー値</returns>
		public Dictionary<string, string> GetKeys()
		{
			// The live internal dictionary is returned, so changes a caller makes to it alter
			// later GetString results.
			return listProperties;
		}

		/// <summary> ファイルを読込む（候補パスを順に確認し、最初に存在したファイルを使う）</summary>
		///		   
		/// <param name="encoding">エンコードタイプ</param>
		/// <param name="baseName">ベース名</param>
		private void BundleImpl(string baseName, Encoding encoding)
		{
			listProperties = new Dictionary<string, string>();

			// The search order is the executing assembly's folder, then prop, wrapper and cache
			// under CommonApplicationData. A file in an earlier location hides the same name in
			// later ones.
			if(System.IO.File.Exists(GetPropertiesFilePath(baseName))) {
				FindBundle(encoding);
				return;
			}

			if(System.IO.File.Exists(GetAppPath(baseName))) {
				FindBundle(encoding);
				return;
			}
			
			if(System.IO.File.Exists(GetWrapperPath(baseName))) {
				FindBundle(encoding);
				return;
			}

			if(System.IO.File.Exists(GetCachePath(baseName))) {
				FindBundle(encoding);
				return;
			}

			// No candidate exists. ResourceBundleDataAccess.Load catches this exception type and
			// rethrows it as EnvironmentException.
			throw new ArgumentNullException("プロパティファイル（" + baseName + "）が存在しておりません");
		}

		/// <summary> 標準のプロパティファイルパス取得</summary>
		///		   
		/// <param name="baseName">ベース名</param>
		/// <returns>プロパティファイルパス</returns>
		private string GetPropertiesFilePath(string baseName)
		{
			fileName = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + Path.DirectorySeparatorChar + baseName + PropertiesExtend;
			return fileName;
		}

		/// <summary> アプリケーション固有のプロパティファイルパス取得</summary>
		///		   
		/// <param name="baseName">ベース名</param>
		/// <returns>プロパティファイルパス</returns>
		private string GetAppPath(string baseName)
		{
			fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ebid\CoreRelay\prop\" + baseName + PropertiesExtend;
			return fileName;
		}

		/// <summary> ラッパーB独自のプロパティファイルパス取得</summary>
		///		   
		/// <param name="baseName">ベース名</param>
		/// <returns>プロパティファイルパス</returns>
		private string GetWrapperPath(string baseName)
		{
			fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\ebid\CoreRelay\wrapper\" + baseName + PropertiesExtend;
			return fileName;
		}

		/// <summary> キャッシュのプロパティファイルパス取得</summary>
		///		   
		/// <param name="baseName">ベース名</param>
		/// <returns>プロパティファイルパス</returns>
		private string GetCachePath(string baseName)
		{
			// The cache path includes ThreadStaticDataAccess.CacheCodeBase, a per-thread value, so
			// the same base name can resolve to different files on different threads.
			fileName = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData)
				+ @"\ebid\CoreRelay\cache\"
				+ ThreadStaticDataAccess.CacheCodeBase
				+ Path.DirectorySeparatorChar
				+ baseName
				+ PropertiesExtend;
			return fileName;
		}

		/// <summary> ファイルを読込む</summary>
		///		   
		/// <param name="encoding">エンコードタイプ</param>
		private void FindBundle(Encoding encoding)
		{
			string[] list1;
			if(encoding != null) {
				list1 = File.ReadAllLines(fileName, encoding);
			} else {
				// Without an explicit encoding, File.ReadAllLines detects a byte order mark and
				// otherwise reads UTF-8.
				list1 = File.ReadAllLines(fileName);
			}
			foreach(string data in list1) {
				if(CheckFormat(data)) {
					// Only the first '=' splits the line, so "a=b=c" gives key "a" and value
					// "b=c". Both parts are trimmed.
					int keyIndex = data.IndexOf('=');
					string key = data.Substring(0, keyIndex).Trim();
					string value = data.Substring((keyIndex + 1)).Trim();

					// One matching pair of outer quotes is removed, e.g. name = "abc" stores abc.
					// A value that is a lone quote character is left as is.
					if(value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\"")) {
						value = value.Substring(1, (value.Length - 2));
					} else if(value.Length > 1 && value.StartsWith("'") && value.EndsWith("'")) {
						value = value.Substring(1, (value.Length - 2));
					}
					try{
						// Add throws on a repeated key and the exception is swallowed, so the
						// first occurrence of a key wins.
						listProperties.Add(key, value);
					}catch(Exception) {
					}
				}
			}
		}

		/// <summary> 「キー=値」形式の行か判定する</summary>
		///		   
		/// <param name="data">データ</param>
		/// <returns>存在可否(存在する場合はtrue、存在しない場合はfalse)</returns>
		private bool CheckFormat(string data)
		{
			// A line counts as a comment only when '!' or '#' is its very first character. A line
			// such as "  #a=b" is still loaded as a key.
			if(!string.IsNullOrEmpty(data)
				&& !data.StartsWith("!")
				&& !data.StartsWith("#")
				&& data.Contains('=')) {
				return true;
			}
			return false;
		}
	}
}

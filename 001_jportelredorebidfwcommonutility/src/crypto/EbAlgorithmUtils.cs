/*
 * Loads two property sets when constructed, one holding algorithm definitions and one holding
 * usage rules, and builds lookup tables from them that the public methods only read. Definitions
 * are grouped by the text before the first dot of each key. The usage rules give each phase a
 * start time, give each phase a list of definitions per category such as sign or digest, and give
 * each definition a phase list per operation. The OID, algorithm-name and XML-string lookups scan
 * the definitions. The list methods pick the phase in force at a given time. The Validate methods
 * check an algorithm and key length against the current phase and throw typed exceptions when the
 * check fails.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.environment;
using System.Globalization;
using Org.BouncyCastle.Security;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// 暗號アルゴリズムユーティリティクラス。
	/// </summary>
	[Serializable]
    public class EbAlgorithmUtils
	{
		/// <summary>
		/// 定義アルゴリズムプロパティマップ。
		/// </summary>
		private Dictionary<string, string> algorithmPropertiesMap = null;

		/// <summary>
		/// アルゴリズム定義プロパティマップ。
		/// </summary>
		private Dictionary<string, string> algorithmDefinePropertiesMap = null;

		/// <summary>
		/// アルゴリズムリストマップ。
		/// </summary>
		private Dictionary<DateTime, Hashtable> algorithmListMap;

		/// <summary>
		/// アルゴリズム定義マップ。
		/// </summary>
		private Dictionary<string, EbAlgorithmDefine> algorithmDefineMap;

		/// <summary>
		/// 検証マップ。
		/// </summary>
		private Dictionary<string, string> validateMap;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public EbAlgorithmUtils()
		{
			algorithmPropertiesMap = new Dictionary<string, string>();
			algorithmDefinePropertiesMap = new Dictionary<string, string>();


			// Both resource bundles are read in full before any table is built, because every
			// Create method works from these two maps.
			algorithmPropertiesMap = GetProperties("algorithm");
			algorithmDefinePropertiesMap = GetProperties("algorithm-define");

			// The definition map must exist first: CreateAlgorithmListMap looks up each listed
			// name in it, so swapping these calls would make it dereference a null map.
			CreateAlgorithmDefineMap();
			CreateAlgorithmListMap();
			CreateValidateMap();
		}

		/// <summary>
		/// X509Certificate2から暗号化した際にセットするデータ(ModulasとExponent)を取出す。
		/// </summary>
		/// <param name="argCertificate">更新情報署名に使用した公開鍵証明書</param>
		/// <returns>署名証明書のキー長</returns>
		public static int GetKeyLength(X509Certificate2 argCertificate)
		{
			if (argCertificate == null)
			{
				throw new ArgumentNullException("X509Certificate2 is null");
			}

			// BitArray holds eight bits per modulus byte, so the result is the byte count times
			// eight: a 256-byte modulus gives 2048. Only certificates carrying an RSA key can be
			// measured this way.
			BitArray bitArray = new BitArray(argCertificate.GetRSAPublicKey().ExportParameters(false).Modulus);
			return bitArray.Length; ;
		}

		/// <summary>
		/// IVを作成する。
		/// </summary>
		/// <param name="argDataBytes">データ</param>
		/// <param name="argAlgorithmDefine">アルゴリズム定義</param>
		/// <returns>IV</returns>
		public static byte[] CreateIV(byte[] argDataBytes, EbAlgorithmDefine argAlgorithmDefine)
		{
			// The IV is random for every call; the callers send it in front of the cipher text.
			int ivSize = argAlgorithmDefine.GetIvSize();

			// アルゴリズム定義にIVの指定がなければ
			if (ivSize == 0)
			{
				// An IV size of zero in the definition yields null rather than an empty array, so
				// callers must test for null.
				return null;
			}

			// IVを作成
			byte[] iv = new byte[ivSize];
			// IVを取得
			RandomNumberGenerator.Create().GetBytes(iv);

			// IVを返却
			return iv;
		}

		/// <summary>
		/// 署名アルゴリズムのリストを取得する。
		/// </summary>
		/// <returns>署名アルゴリズムのリスト</returns>
		public virtual List<EbAlgorithmDefine> GetSignAlgorithmList()
		{
			// The result depends on the local clock, since the phase chosen is the one whose start
			// has most recently passed.
			return this.GetSignAlgorithmList(DateTime.Now);
		}

		/// <summary>
		/// 署名アルゴリズムのリストを取得する。
		/// </summary>
		/// <param name="argDate">基点日時</param>
		/// <returns>署名アルゴリズムのリスト</returns>
		public List<EbAlgorithmDefine> GetSignAlgorithmList(DateTime argDate)
		{
			// The category key is the first part of a phase rule key, e.g. sign.phase1.
			// NoSuchAlgorithmException is thrown when no phase has started by argDate or the
			// category's list for that phase is empty.
			return GetAlgorithmList("sign", argDate);
		}

		/// <summary>
		/// 署名証明書のアルゴリズムとOIDからユーティリティが使えるかどうかを判定する。
		/// </summary>
		/// <param name="argOid">暗号アルゴリズムOID</param>
		/// <param name="argKeyLength">暗号鍵のビット長</param>
		public void ValidateVerifyCertByOid(string argOid, int argKeyLength)
		{
			// アルゴリズム定義情報を取得
			EbAlgorithmDefine algorithmDefine = GetAlgorithmByOid(argOid);
			// 署名証明書アルゴリズム検証
			ValidateVerifyCert(algorithmDefine.GetAlgorithm(), argKeyLength);
		}

		/// <summary>
		/// ダイジェストアルゴリズムのリストを取得する。
		/// </summary>
		/// <returns>ダイジェストアルゴリズムのリスト</returns>
		public List<EbAlgorithmDefine> GetDigestAlgorithmList()
		{
			return this.GetDigestAlgorithmList(DateTime.Now);
		}

		/// <summary>
		/// ダイジェストアルゴリズムのリストを取得する。
		/// </summary>
		/// <param name="argDate">基点日時</param>
		/// <returns>ダイジェストアルゴリズムのリスト</returns>
		public List<EbAlgorithmDefine> GetDigestAlgorithmList(DateTime argDate)
		{
			return GetAlgorithmList("digest", argDate);
		}

		/// <summary>
		/// 共通鍵アルゴリズムのリストを取得する。
		/// </summary>
		/// <returns>共通鍵アルゴリズムのリスト</returns>
		public virtual List<EbAlgorithmDefine> GetSecretAlgorithmList()
		{
			return this.GetSecretAlgorithmList(DateTime.Now);
		}

		/// <summary>
		/// 共通鍵アルゴリズムのリストを取得する。
		/// </summary>
		/// <param name="argDate">基点日時</param>
		/// <returns>共通鍵アルゴリズムのリスト</returns>
		public List<EbAlgorithmDefine> GetSecretAlgorithmList(DateTime argDate)
		{
			return GetAlgorithmList("secret", argDate);
		}

		/// <summary>
		/// 擬似乱数アルゴリズムのリストを取得する。
		/// </summary>
		/// <returns>擬似乱数アルゴリズムのリスト</returns>
		public virtual List<EbAlgorithmDefine> GetPrngAlgorithmList()
		{
			return this.GetPrngAlgorithmList(DateTime.Now);
		}

		/// <summary>
		/// 擬似乱数アルゴリズムのリストを取得する。
		/// </summary>
		/// <param name="argDate">基点日時</param>
		/// <returns>擬似乱数アルゴリズムのリスト</returns>
		public List<EbAlgorithmDefine> GetPrngAlgorithmList(DateTime argDate)
		{
			return GetAlgorithmList("prng", argDate);
		}

		/// <summary>
		/// XMLからアルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argXmlString">XMLから取得する文字列</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByXmlString(string argXmlString)
		{
			// Key length 0 means "any length": the first definition with this XML string is
			// returned.
			return GetAlgorithmByXmlString(argXmlString, 0);
		}

		/// <summary>
		/// XMLからアルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argXmlString">XMLから取得する文字列</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByXmlString(string argXmlString, int argKeyLength)
		{
			// Scans in the map's enumeration order, so when several definitions share the string
			// and argKeyLength is 0, whichever comes first wins. Definitions with a null XML
			// string are skipped, and a null argXmlString throws NullReferenceException at the
			// first definition that has one.
			foreach (KeyValuePair<string, EbAlgorithmDefine> pair in algorithmDefineMap)
			{
				EbAlgorithmDefine def = pair.Value;
				string xmlString = def.GetXmlString();
				if (xmlString != null)
				{
					if (argKeyLength == 0)
					{
						if (!argXmlString.Equals(xmlString))
						{
							continue;
						}
						return def;
					}
					else if (argKeyLength > 0)
					{
						int defKeyLength = def.GetKeyLength();
						// A positive length must equal the definition's exactly, while a negative
						// length matches nothing and always ends in the exception below.
						if (argXmlString.Equals(xmlString) && argKeyLength == defKeyLength)
						{
							return def;
						}
					}
				}
			}

			// The message carries the length only when one was asked for: "X" with 2048 gives
			// "X,2048".
			if (argKeyLength == 0)
			{
				throw new NoSuchAlgorithmException(argXmlString);
			}
			else
			{
				throw new NoSuchAlgorithmException(argXmlString + "," + argKeyLength);
			}
		}

		/// <summary>
		/// アルゴリズムからアルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByAlgorithm(string argAlgorithm)
		{
			return GetAlgorithmByAlgorithm(argAlgorithm, 0);
		}

		/// <summary>
		/// アルゴリズムからアルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByAlgorithm(string argAlgorithm, int argKeyLength)
		{
			// Follows the same matching rules as GetAlgorithmByXmlString, keyed on the algorithm
			// name.
			foreach (KeyValuePair<string, EbAlgorithmDefine> pair in algorithmDefineMap)
			{
				EbAlgorithmDefine def = pair.Value;
				string algorithm = def.GetAlgorithm();
				if (algorithm != null)
				{
					if (argKeyLength == 0)
					{
						if (!argAlgorithm.Equals(algorithm))
						{
							continue;
						}
						return def;
					}
					else if (argKeyLength > 0)
					{
						int defKeyLength = def.GetKeyLength();
						if (argAlgorithm.Equals(algorithm) && argKeyLength == defKeyLength)
						{
							return def;
						}
					}
				}
			}

			if (argKeyLength == 0)
			{
				throw new NoSuchAlgorithmException(argAlgorithm);
			}
			else
			{
				throw new NoSuchAlgorithmException(argAlgorithm + "," + argKeyLength);
			}
		}

		/// <summary>
		/// アルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argOid">OID</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByOid(string argOid)
		{
			return GetAlgorithmByOid(argOid, 0);
		}

		/// <summary>
		/// アルゴリズム定義を取得する。
		/// </summary>
		/// <param name="argOid">OID</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine GetAlgorithmByOid(string argOid, int argKeyLength)
		{

			// Follows the same rules again, keyed on the OID. ValidateVerifyCertByOid uses the
			// length-0 form and so takes the first definition with the OID, passing on only its
			// algorithm name.
			foreach (KeyValuePair<string, EbAlgorithmDefine> pair in algorithmDefineMap)
			{
				EbAlgorithmDefine def = pair.Value;
				string oid = def.GetOid();
				if (oid != null)
				{
					if (argKeyLength == 0)
					{
						if (!argOid.Equals(oid))
						{
							continue;
						}
						return def;
					}
					else if (argKeyLength > 0)
					{
						int defKeyLength = def.GetKeyLength();
						if (argOid.Equals(oid) && argKeyLength == defKeyLength)
						{
							return def;
						}
					}
				}
			}

			if (argKeyLength == 0)
			{
				throw new NoSuchAlgorithmException(argOid);
			}
			else
			{
				throw new NoSuchAlgorithmException(argOid + "," + argKeyLength);
			}

		}

		/// <summary>
		/// ダイジェスト検証アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine ValidateVerifyDigest(string argAlgorithm)
		{
			// With key length 0, only definitions declared with length 0 pass the existence check
			// in Validate, and the key-length phase check is skipped.
			string method = "verifyDigest";
			return Validate(method, argAlgorithm, 0);
		}

		/// <summary>
		/// 検証アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine ValidateVerify(string argAlgorithm, int argKeyLength)
		{
			// 識別子
			string method = "verify";
			// 検証結果を返す
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// 署名証明書検証アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine ValidateVerifyCert(string argAlgorithm, int argKeyLength)
		{
			// 識別子
			string method = "verifyCert";
			// 検証結果を返す
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// 共通鍵復号アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public virtual EbAlgorithmDefine ValidateDecrypt(string argAlgorithm, int argKeyLength)
		{
			// The operation name is the prefix of this operation's rule keys, e.g.
			// decrypt.defA=phase1,phase2.
			string method = "decrypt";
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// 共通鍵暗号検証アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public virtual EbAlgorithmDefine ValidateEncrypt(string argAlgorithm, int argKeyLength)
		{
			string method = "encrypt";
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// 公開鍵復号アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public EbAlgorithmDefine ValidatePublicDecrypt(string argAlgorithm, int argKeyLength)
		{
			// Validate's prefix test is case-sensitive, so "decrypt." does not match inside
			// "publicDecrypt." and the two sets of rules stay apart.
			string method = "publicDecrypt";
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// 公開鍵暗号検証アルゴリズムを検証する。
		/// </summary>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		public virtual EbAlgorithmDefine ValidatePublicEncrypt(string argAlgorithm, int argKeyLength)
		{
			string method = "publicEncrypt";
			return Validate(method, argAlgorithm, argKeyLength);
		}

		/// <summary>
		/// アルゴリズムリストマップを生成する。
		/// </summary>
		private void CreateAlgorithmListMap()
		{
			//初期化
			algorithmListMap = new Dictionary<DateTime, Hashtable>();

			// Each from.<phase> entry names one phase and its start time: from.phase1 gives phase
			// phase1.
			Dictionary<string, string> fromMap = GetSubMap(algorithmPropertiesMap, "from");
			// 基点日時分ループ
			foreach (KeyValuePair<string, string> pair in fromMap)
			{
				// For this phase, the rule keys are narrowed by GetCreateMap, flipped from
				// sign.phase1 to phase1.sign, then cut to this phase's entries, leaving keys such
				// as sign.
				string phase = pair.Key;
				// 日付別ハッシュマップ取得
				Hashtable algorithmListMapValue = GetAlgorithmListMapValue(GetSubMap(ChangePlace(GetCreateMap()), phase));
				string fromDateStr = pair.Value;

				DateTime? fromDate = null;
				// A blank start time is taken as DateTime.MinValue, round-tripped through a
				// current-culture string, so that phase counts as started at any time.
				if (fromDateStr == null || fromDateStr.Trim().Length == 0)
				{
					fromDate = DateTime.Parse((DateTime.MinValue).ToString());
				}
				else
				{
					String formatString = "yyyy-MM-dd HH:mm:ss";
					// Any form other than yyyy-MM-dd HH:mm:ss throws FormatException here, out of
					// the constructor.
					fromDate = DateTime.ParseExact(fromDateStr, formatString, null);
				}

				// Two phases with the same start time make Add throw ArgumentException.
				algorithmListMap.Add((DateTime)fromDate,
										algorithmListMapValue);
			}
		}

		/// <summary>
		/// Keeps only the per-category rule keys: the key must contain "phase" and must not contain
		/// "from". Both are substring tests, so a key that mentions "from" anywhere is dropped.
		/// </summary>
		private Dictionary<string, string> GetCreateMap()
		{
			Dictionary<string, string> tempMap = new Dictionary<string, string>();

			foreach (KeyValuePair<string, string> pair in algorithmPropertiesMap)
			{
				string key = pair.Key;
				if (key.IndexOf("phase") != -1 && key.IndexOf("from") == -1)
				{
					tempMap.Add(key, pair.Value);
				}
			}
			return tempMap;
		}

		/// <summary>
		/// アルゴリズム検証マップを生成する。
		/// </summary>
		private void CreateValidateMap()
		{
			// Unlike GetCreateMap, this tests the value, not the key. An entry such as
			// verify.defA=phase1,phase2 joins because its value mentions "phase", while category
			// lists and start times join only if their text happens to contain it.
			validateMap = new Dictionary<string, string>();

			foreach (KeyValuePair<string, string> pair in algorithmPropertiesMap)
			{
				string value = pair.Value;
				if (value.IndexOf("phase") != -1)
				{
					validateMap.Add(pair.Key, value);
				}
			}
		}

		/// <summary>
		/// アルゴリズムの定義マップを生成する。
		/// </summary>
		/// <param name="argMap">作成マップ</param>
		/// <returns>アルゴリズムの定義マップ</returns>
		private Hashtable GetAlgorithmListMapValue(Dictionary<string, string> argMap)
		{
			// Builds, for one phase, a table from category name to the list of definitions in that
			// category.
			Hashtable algorithmListMapValue = new Hashtable();

			foreach (KeyValuePair<string, string> entry in argMap)
			{
				string method = entry.Key;
				// The split characters are backslash and dot. Keys coming from ChangePlace and
				// GetSubMap have no dot left, so this leaves them unchanged.
				method = method.Split("\\.".ToCharArray())[0];
				string algorithms = entry.Value;

				List<EbAlgorithmDefine> algorithmDefineList = new List<EbAlgorithmDefine>();

				// Names are not trimmed, so "defA, defB" looks up " defB". Names missing from the
				// definition map are dropped without error, which can leave an empty list.
				foreach (string algorithmDefineKey in CutComma(algorithms))
				{
					if (algorithmDefineKey != null)
					{
						EbAlgorithmDefine algorithmDefine = null;
						if (algorithmDefineMap.ContainsKey(algorithmDefineKey))
						{
							algorithmDefine = algorithmDefineMap[algorithmDefineKey];
							algorithmDefineList.Add(algorithmDefine);
						}
					}
				}
				algorithmListMapValue.Add(method, algorithmDefineList);
			}

			return algorithmListMapValue;
		}

		/// <summary>
		/// アルゴリズム定義マップを生成する。
		/// </summary>
		private void CreateAlgorithmDefineMap()
		{
			algorithmDefineMap = new Dictionary<string, EbAlgorithmDefine>();

			foreach (KeyValuePair<string, string> pair in algorithmDefinePropertiesMap)
			{
				string key = pair.Key;

				// The base key is the text before the first dot, so defA.x and defA.y both belong
				// to defA. A key without a dot makes Substring throw ArgumentOutOfRangeException.
				string base_ = key.Substring(0, key.IndexOf("."));

				// Each base is built once from all its entries, so the later keys of the same base
				// are skipped here.
				if (!algorithmDefineMap.ContainsKey(base_))
				{
					algorithmDefineMap.Add(base_, new EbAlgorithmDefine(GetSubMap(algorithmDefinePropertiesMap, base_)));
				}

			}
		}

		/// <summary>
		/// プロパティマップを取得する。
		/// </summary>
		/// <param name="argBaseName">リソースバンドル名</param>
		/// <returns>プロパティマップ</returns>
		private Dictionary<string, string> GetProperties(string argBaseName)
		{

			// Copies every key of the named bundle into a new dictionary, reading each value again
			// through GetString.
			Dictionary<string, string> tempMap = new Dictionary<string, string>();

			ResourceBundle resource = new ResourceBundle(argBaseName);

			IEnumerator<KeyValuePair<string, string>> enums = resource.GetKeys().GetEnumerator();
			while (enums.MoveNext())
			{
				KeyValuePair<string, string> temp = enums.Current;
				string key = temp.Key;
				string value = resource.GetString(key);

				tempMap.Add(key, value);
			}

			return tempMap;
		}

		/// <summary>
		/// パラメータのカンマで分割し、リストを返す。
		/// </summary>
		/// <param name="argTarget">分割する文字列</param>
		/// <returns>分割したリスト</returns>
		private ICollection<string> CutComma(string argTarget)
		{
			// Splits on commas only, keeping empty and space-padded entries: "a,,b" gives three
			// items, the middle one empty.
			return new List<string>(argTarget.Split(",".ToCharArray()));
		}

		/// <summary>
		/// サブマップを取得する。
		/// </summary>
		/// <param name="argMap">プロパティマップ</param>
		/// <param name="argKey">キー</param>
		/// <returns>サブマップ</returns>
		private Dictionary<string, string> GetSubMap(Dictionary<string, string> argMap, string argKey)
		{
			// Picks keys that begin with argKey plus a dot and cuts them after the first dot, so
			// from.phase1 taken under "from" becomes phase1. Keys whose remainder is blank are
			// left out.
			Dictionary<string, string> tempMap = new Dictionary<string, string>();

			int subIndex = 0;
			IEnumerator<KeyValuePair<string, string>> enums = argMap.GetEnumerator();
			while (enums.MoveNext())
			{
				KeyValuePair<string, string> temp = enums.Current;
				string key = temp.Key;
				if (key.StartsWith(argKey + "."))
				{
					subIndex = key.IndexOf(".");
					string subKey = key.Substring(subIndex + 1);
					if (subKey.Trim().Length != 0)
					{
						tempMap.Add(subKey, temp.Value);
					}
				}
			}

			return tempMap;
		}

		/// <summary>
		/// キーのフェーズとメソッドを入れ替えたマップを生成する。
		/// </summary>
		/// <param name="argMap">作成マップ</param>
		/// <returns>キーのフェーズとメソッドを入れ替えたマップ</returns>
		private Dictionary<string, string> ChangePlace(Dictionary<string, string> argMap)
		{
			// Swaps the first two parts, so sign.phase1 becomes phase1.sign, ready for GetSubMap
			// by phase. Parts after the second are dropped, and a key with only one part throws
			// IndexOutOfRangeException.
			Dictionary<string, string> tempMap = new Dictionary<string, string>();

			foreach (KeyValuePair<string, string> pair in argMap)
			{
				string[] eachKey = pair.Key.Split("\\.".ToCharArray());
				string key = eachKey[1] + "." + eachKey[0];

				tempMap.Add(key, pair.Value);
			}
			return tempMap;
		}

		/// <summary>
		/// アルゴリズムリストを取得する。
		/// </summary>
		/// <param name="argMethod">アルゴリズムの処理区分</param>
		/// <param name="argDate">日時</param>
		/// <returns>アルゴリズム定義リスト</returns>
		private List<EbAlgorithmDefine> GetAlgorithmList(string argMethod, DateTime argDate)
		{
			try
			{
				// Every failure in the lookup, including no phase having started by argDate, comes
				// out as NoSuchAlgorithmException naming the category.
				DateTime fromDate = GetFromDate(algorithmListMap, argDate);
				// A category absent from that phase gives null from the Hashtable indexer rather
				// than an exception, and the empty check below then rejects it.
				List<EbAlgorithmDefine> algorithmDefineList = (List<EbAlgorithmDefine>)algorithmListMap[fromDate][argMethod];

				if (algorithmDefineList == null || algorithmDefineList.Count == 0)
				{
					throw new NoSuchAlgorithmException(argMethod);
				}
				// The list stored in the map is returned itself, so a caller's changes show up in
				// later lookups.
				return algorithmDefineList;
			}
			catch (Exception)
			{
				throw new NoSuchAlgorithmException(argMethod);
			}
		}

		/// <summary>
		/// 基点日時を取得する。
		/// </summary>
		/// <param name="argMap">日付別アルゴリズムマップ</param>
		/// <param name="argDate">日時</param>
		/// <returns>基点日時</returns>
		private DateTime GetFromDate(Dictionary<DateTime, Hashtable> argMap, DateTime argDate)
		{
			try
			{
				DateTime? fromDateTime = null;

				// Takes the last key in enumeration order that is not after argDate. This is the
				// latest qualifying date only when phases were added in ascending date order: with
				// MinValue, T1, T2 and T1 < argDate < T2, it picks T1.
				foreach (DateTime date in argMap.Keys)
				{
					if (date.CompareTo(argDate) <= 0)
					{
						fromDateTime = date;
					}
				}

				// If no key qualifies, unboxing the null throws InvalidOperationException, which
				// is rethrown as a plain Exception.
				return (DateTime)fromDateTime;

			}
			catch (Exception)
			{
				throw new Exception();
			}
		}

		/// <summary>
		/// 現在のフェイズを取得する。
		/// </summary>
		/// <returns>現在のフェイズ</returns>
		private string GetCurrentPhase()
		{
			// Repeats the start-time parsing against the current time and returns a phase name
			// rather than a date. The result is null when no phase has started.
			Dictionary<string, string> fromMap = GetSubMap(algorithmPropertiesMap, "from");

			string currentPhase = null;
			DateTime? fromDate = null;

			foreach (KeyValuePair<string, string> pair in fromMap)
			{
				string fromDateStr = pair.Value;

				if (fromDateStr == null || fromDateStr.Trim().Length == 0)
				{
					fromDate = DateTime.Parse((DateTime.MinValue).ToString());
				}
				else
				{
					try
					{
						fromDate = DateTime.ParseExact(fromDateStr, "yyyy-MM-dd HH:mm:ss", null);
					}
					catch (FormatException)
					{
						// The constructor parses the same text, so a malformed start time would
						// already have failed there with FormatException.
						throw new InvalidOperationException();
					}
				}

				// The last qualifying entry in enumeration order wins, as in GetFromDate.
				if (((DateTime)fromDate).CompareTo(DateTime.Now) <= 0)
				{
					currentPhase = pair.Key;
				}
			}

			return currentPhase;
		}

		/// <summary>
		/// アルゴリズム検証。
		/// </summary>
		/// <param name="argMethod">アルゴリズム処理</param>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズム定義</returns>
		private EbAlgorithmDefine Validate(string argMethod, string argAlgorithm, int argKeyLength)
		{

			// Collects this operation's rules keyed by definition name: for verify, the entry
			// verify.defA=phase1,phase2 becomes defA=phase1,phase2. The cut assumes the matched
			// prefix starts the key.
			Dictionary<string, string> tempMap = new Dictionary<string, string>();

			foreach (KeyValuePair<string, string> pair in validateMap)
			{
				string key = pair.Key;
				if (key.IndexOf(argMethod + ".") != -1)
				{
					tempMap.Add(key.Substring(argMethod.Length + 1), pair.Value);
				}
			}



			// アルゴリズムの存在チェックを行う。
			EbAlgorithmDefine algorithmDefine = FindDefineByAlgorithmKeyLength(tempMap, argAlgorithm, argKeyLength);
			// FindDefineByAlgorithmKeyLength needs exact key-length equality, so argKeyLength 0
			// finds only definitions declared with length 0.
			if (algorithmDefine == null)
			{
				if (argKeyLength == 0)
				{
					throw new NoSuchAlgorithmException("algorithm not exist.[algorithm=" + argAlgorithm + "]");
				}
				else
				{
					throw new NoSuchAlgorithmException("algorithm not exist.[algorithm=" + argAlgorithm + ", keyLength=" + argKeyLength + "]");
				}
			}


			// 現在のフェーズを取得する。
			string currentPhase = GetCurrentPhase();
			// 日時チェック
			// アルゴリズムの有効期限・利用開始日時のチェックを行う。
			List<string> algorithmPhase = GetAlgorithmPhase(tempMap, argAlgorithm);
			// The phase list merges the phases of every definition with this algorithm name that
			// has a rule for the operation, whatever its key length.
			int compareResult = 0;

			Exception invalidE = null;
			foreach (string item in algorithmPhase)
			{
				// 要求された処理の日付が指定された期限の間に含まれるかチェックする。
				compareResult = CultureInfo.CurrentCulture.CompareInfo.Compare(item, currentPhase, CompareOptions.Ordinal);
				if (compareResult == 0)
				{
					invalidE = null;
					break;
				}
				else if (compareResult > 0)
				{
					if (argKeyLength == 0)
					{
						invalidE = new EbAlgorithmNotYetValidException("algorithm cannot be used yet.[algorithm=" + argAlgorithm + "]");

					}
					else
					{
						invalidE = new EbAlgorithmNotYetValidException("algorithm cannot be used yet.[algorithm=" + argAlgorithm + ", keyLength=" + argKeyLength + "]");

					}
				}
				else if (compareResult < 0)
				{
					if (argKeyLength == 0)
					{
						invalidE = new EbAlgorithmExpiredException("algorithm expired.[algorithm=" + argAlgorithm + "]");

					}
					else
					{
						invalidE = new EbAlgorithmExpiredException("algorithm expired.[algorithm=" + argAlgorithm + ", keyLength=" + argKeyLength + "]");

					}
				}
			}
			if (invalidE != null)
			{
				throw invalidE;
			}


			// Without a key length, only the algorithm-level phases are checked.
			if (argKeyLength == 0)
			{
				return algorithmDefine;
			}

			// キー長チェックを行う。
			List<string> keyLengthPhase = GetKeyLengthPhase(tempMap, argAlgorithm, argKeyLength);

			// Applies the same rule to the phases of definitions that match both name and length.
			// invalidE is null here, since any earlier value was thrown.
			int keylengthCompareResult = 0;
			foreach (string item in keyLengthPhase)
			{// 要求された処理の日付が指定された期限の間に含まれるかチェックする。
				keylengthCompareResult = CultureInfo.CurrentCulture.CompareInfo.Compare(item, currentPhase, CompareOptions.Ordinal);
				if (keylengthCompareResult == 0)
				{
					invalidE = null;
					break;

				}
				else if (keylengthCompareResult > 0)
				{
					invalidE = new EbKeyLengthNotYetValidException("keyLength cannot be used yet.[algorithm=" + argAlgorithm + ", keyLength=" + argKeyLength + "]");
				}
				else if (keylengthCompareResult < 0)
				{
					invalidE = new EbKeyLengthExpiredException("keyLength expired.[algorithm=" + argAlgorithm + ", keyLenght=" + argKeyLength + "]");
				}
			}
			if (invalidE != null)
			{
				throw invalidE;
			}

			return algorithmDefine;
		}

		/// <summary>
		/// アルゴリズムからフェーズのリストを取得する。
		/// </summary>
		/// <param name="argTargetMap">アルゴリズム検証用マップ</param>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <returns>アルゴリズムフェーズリスト</returns>
		private List<string> GetAlgorithmPhase(Dictionary<string, string> argTargetMap, string argAlgorithm)
		{

			// Merges the comma-separated phase lists without duplicates, in first-seen order.
			List<string> algorithmPhaseList = new List<string>();
			foreach (KeyValuePair<string, EbAlgorithmDefine> pair in algorithmDefineMap)
			{
				string key = pair.Value.GetAlgorithm();
				if (argAlgorithm.Equals(key))
				{
					string phaseKey = pair.Key;
					if (argTargetMap.ContainsKey(phaseKey))
					{
						string phase = argTargetMap[phaseKey];
						foreach (var item in CutComma(phase))
						{
							if (!algorithmPhaseList.Contains(item))
							{
								algorithmPhaseList.Add(item);
							}
						}
					}
				}
			}
			return algorithmPhaseList;
		}

		/// <summary>
		/// キー長からフェーズのリストを取得する。
		/// </summary>
		/// <param name="argTargetMap">アルゴリズム検証用マップ</param>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argKeyLength">キー長</param>
		/// <returns>アルゴリズムフェーズリスト</returns>
		private List<string> GetKeyLengthPhase(Dictionary<string, string> argTargetMap, string argAlgorithm, int argKeyLength)
		{

			// Does the same merge as GetAlgorithmPhase, restricted to definitions whose key length
			// also matches.
			List<string> keyLengthPhaseList = new List<string>();
			foreach (KeyValuePair<string, EbAlgorithmDefine> pair in algorithmDefineMap)
			{

				EbAlgorithmDefine def = pair.Value;
				string key = def.GetAlgorithm();
				int length = def.GetKeyLength();
				if (argAlgorithm.Equals(key) && argKeyLength == length)
				{
					string phaseKey = pair.Key;
					if (argTargetMap.ContainsKey(phaseKey))
					{
						string phase = argTargetMap[phaseKey];
						foreach (var item in CutComma(phase))
						{
							if (!keyLengthPhaseList.Contains(item))
							{
								keyLengthPhaseList.Add(item);
							}
						}
					}
				}
			}
			return keyLengthPhaseList;
		}

		/// <summary>
		/// 該当するアルゴリズムが存在するかチェックする。
		/// </summary>
		/// <param name="argTargetMap">処理区分とアルゴリズムが紐づいたマップ</param>
		/// <param name="argAlgorithm">検査に使用するアルゴリズム</param>
		/// <param name="argKeyLength">検査に使用する鍵長</param>
		/// <returns>アルゴリズム定義。存在しない場合はnull。</returns>
		private EbAlgorithmDefine FindDefineByAlgorithmKeyLength(Dictionary<string, string> argTargetMap, string argAlgorithm, int argKeyLength)
		{

			foreach (KeyValuePair<string, string> pair in argTargetMap)
			{
				// defineのセッティング
				string algorithmDefineKey = pair.Key;
				// Every rule key must name a defined definition, or the indexer throws
				// KeyNotFoundException. The first match in enumeration order is returned.
				EbAlgorithmDefine algorithmDefine = algorithmDefineMap[algorithmDefineKey];
				if (algorithmDefine.GetAlgorithm().Equals(argAlgorithm) && algorithmDefine.GetKeyLength() == argKeyLength)
				{
					return algorithmDefine;
				}
			}
			return null;
		}
	}
}

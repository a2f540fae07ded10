/*
 * Builds, once and under a lock, a cached set of bridge CA distinguished names read from the
 * numbered environment entries BcaDn.1, BcaDn.2 and onward. It falls back to two built-in names
 * when none are configured. Init empties the cache so that the next GetBridgeMap call reads the
 * entries again.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System;
using System.Collections.Generic;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbBridgeDN
    {
		/// <summary>クラス名</summary>
		private static readonly string className = "EbBridgeDN";

		/// <summary>
		/// EnvironmentKeyNameBcaDn
		/// </summary>
		public static readonly string EnvironmentKeyNameBcaDn = "BcaDn";
		/// <summary>
		/// GpkiのブリッジCA番兵
		/// </summary>
		public static readonly string GpkiBcaDn = "OU=BridgeCA,O=Japanese Government,C=JP";
		/// <summary>
		/// LGPKIのブリッジCA番兵
		/// </summary>
		public static readonly string LgpkiBcaDn = "OU=Bridge CA U8,O=LGPKI,C=JP";
		/// <summary>
		/// ブリッジCAリストキャッシュ
		/// </summary>
		private static Dictionary<string, string> bridgeDnMap;

		/// <summary>
		/// 排他制御用オブジェクト
		/// </summary>
		private static object thislock = new object();

		/// <summary>
		/// 初期化
		/// </summary>
		public static void Init()
		{
			bridgeDnMap = null;
		}

		/// <summary>
		/// ブリッジCAリストを取得
		/// 環境変数からブリッジCAリストを取得
		/// </summary>
		/// <returns>ブリッジCAリスト</returns>
		public static Dictionary<String, String> GetBridgeMap()
		{
			lock (thislock)
			{
				if (bridgeDnMap == null)
				{
					EbEncryptionEnvironment env = EbEncryptionEnvironment.GetInstance(className);
					bridgeDnMap = new Dictionary<String, String>();

					// Reading stops at the first missing or blank number, so with BcaDn.1 and
					// BcaDn.3 but no BcaDn.2, only the first is used.
					for (int i = 1; i < int.MaxValue; i++)
					{
						String key = EnvironmentKeyNameBcaDn + "." + i;
						String param = env.GetEnvironment(key, null);
						if (param == null || param.Trim().Length == 0)
						{
							break;
						}
						// Each value is decoded, then re-emitted through X509Name with RFC 2253
						// symbols and unreversed order, so all stored names share one string form.
						param = EbMultiTrustProperties.DecodeDN(param);

						X509Name x509Name = new X509Name(param);
						param = x509Name.ToString(false, X509Name.RFC2253Symbols);

						// Key and value are the same string, so the map acts as a set; a name
						// configured twice makes Add throw ArgumentException.
						bridgeDnMap.Add(param, param);
					}
					if (bridgeDnMap.Count == 0)
					{
						bridgeDnMap.Add(GpkiBcaDn, GpkiBcaDn);
						bridgeDnMap.Add(LgpkiBcaDn, LgpkiBcaDn);
					}
				}
			}
			return bridgeDnMap;
		}
	}
}

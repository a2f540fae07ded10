/*
 * Maps X.509 certificates and CRLs to lookup keys and resolves those keys against a repository.
 * The repository is either a resource-bundle property file or an in-memory dictionary of
 * certificate and CRL objects. LoadProperties, reached from both constructors, fixes the backing
 * store: the "tool" base name loads nothing, a supplied map selects memory mode, and otherwise a
 * ResourceBundleDataAccess is opened. A key is a DN, then a ".authorityKeyId.subjectKeyId."
 * pattern, an optional kind suffix and a ".n" counter. GetObject and CreateProperties build the
 * in-memory map, and the GetForward, GetReverse and GetCurrent lookups read it through LoadCert
 * and LoadCRL.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto.x509extentions;
using jp.or.telredor.ebidfw.common.utility.environment;
using log4net;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using BcX509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// <para>
	/// 公開鍵証明書/失効リスト検索情報プロパティ管理クラス
	/// </para>
	/// </summary>
	/// <remarks>
	/// Created on 2009/07/21
	/// </remarks>
	/// 
	/// <since>3.5</since>
	/// <seealso cref="EbPublicKeyCertificateService"/>
	/// <seealso cref="EbCRLService"/>
	/// 
	/// <version>1.0.0</version>
	public class EbCertificatePathProperties
	{
		/// <summary>クラス名</summary>
		private static readonly string className = "EbCertificatePathProperties";

		/// <summary>証明書リポジトリの保存場所を指定する属性キー名</summary>
		/// <since>4.0</since>
		public static readonly string EnvironmentKeyNameCacertsHomePath = "CaCertsHomePath";

		/// <summary>デバックログ属性キー名</summary>
		/// <since>4.0</since>
		public static readonly string EnvironmentKeyNameDebug = "Debug";

		/// <summary>公開鍵証明書の基本情報ファイルの名称を表します。</summary>
		/// <since>4.0</since>
		public static readonly string Certs = "certs";

		/// <summary>失効リストの基本情報ファイルの名称を表します。</summary>
		/// <since>4.0</since>
		public static readonly string Crls = "crls";

		/// <summary>ツール用の場合</summary>
		/// <since>4.0</since>
		public static readonly string Tool = "tool";

		/// <summary>UserHome環境変数を表します。</summary>
		/// <since>3.5</since>
		public static readonly string UserHome = "USERPROFILE";

		/// <summary>証明書の種別（ブリッジ用証明書）を表します。</summary>
		/// <since>3.5</since>
		public static readonly string Link = "LINK";

		/// <summary>証明書の種別（旧鍵で署名されたブリッジ用証明書）を表します。</summary>
		/// <since>3.5</since>
		/// 
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public static readonly string LinkOldWithNew = "OLD_WITH_NEW";

		/// <summary>証明書の種別（新鍵で署名されたブリッジ用証明書）を表します。</summary>
		/// <since>3.5</since>
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public static readonly string LinkNewWithOld = "NEW_WITH_OLD";

		/// <summary>証明書の種別（当該CAが発行（発給）した証明書）を表します。</summary>
		/// <since>3.5</since>
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public static readonly string IssuedToThisCa = "TO_CA";

		/// <summary>証明書の種別（当該CAが発行（発給）でない証明書）を表します。</summary>
		/// <since>3.5</since>
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public static readonly string IssuedByThisCa = "BY_CA";

		/// <summary>log4netロガー</summary>
		/// 
		private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>EbEncryptionEnvironment</summary>
		/// <since>4.0</since>
		internal EbEncryptionEnvironment env;

		/// <summary>証明書リポジトリ登録情報</summary>
		/// <since>3.5</since>
		internal EnvironmentDataAccess properties;
		
		/// <summary>デバックログONフラグ</summary>
		/// <since>4.0</since>
		internal bool isDebugOn;

		/// <summary>デバックログTrace出力ONフラグ</summary>
		/// <since>4.0</since>
		internal bool isDebugTrace;
		
		/// <summary>デバックログPrint出力ONフラグ</summary>
		/// <since>4.0</since>
		internal bool isDebugPrint;
		
		/// <summary>デバックログDetail出力ONフラグ</summary>
		/// <since>4.0</since>
		internal bool isDebugDetail;

		/// <summary>証明書リポジトリの基本情報ファイルの名称</summary>
		/// <since>4.0</since>
		private string baseName = null;

		/// <summary>メモリ上の証明書リポジトリ格納領域</summary>
		/// <since>4.0</since>
		internal Dictionary<string, object> mapEnvironment = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="argBaseName">基本情報ファイルの名前。</param>
		/// <exception cref="System.IO.FileNotFoundException">
		/// 属性定義ファイルの取得に失敗した場合。
		/// </exception>
		/// <exception cref="EbEncryptionException">
		/// 起動に失敗した場合。
		/// </exception>
		/// <since>3.5</since>
		internal EbCertificatePathProperties(string argBaseName) : this(argBaseName, null)
		{
		}	// constructor

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="argBaseName">基本情報ファイルの名前。</param>
		/// <param name="argMapEnvironment">メモリ上の証明書リポジトリ格納領域。</param>
		/// <exception cref="System.IO.FileNotFoundException">
		/// 属性定義ファイルの取得に失敗した場合。
		/// </exception>
		/// <exception cref="EbEncryptionException">
		/// 起動に失敗した場合。
		/// </exception>
		/// <since>4.0</since>
		internal EbCertificatePathProperties(string argBaseName, Dictionary<string, object> argMapEnvironment)
		{
			// All setup is delegated to LoadProperties. A property file that cannot be read
			// surfaces here as FileNotFoundException.
			LoadProperties(argBaseName, argMapEnvironment);
		}	// constructor

		/// <summary>
		/// 証明書リポジトリ登録情報格納インスタンスを取得する。
		/// </summary>
		/// <param name="argBaseName">書リポジトリの基本情報ファイル名の名称。</param>
		/// <returns>証明書リポジトリ登録情報格納インスタンス</returns>
		/// <since>4.0</since>
		public static EbCertificatePathProperties GetInstance(string argBaseName)
		{
			// A null map makes LoadProperties open the property file named by the base name,
			// unless that name is "tool".
			return GetInstance(argBaseName, null);
		}	// method

		/// <summary>
		/// 証明書リポジトリ登録情報格納インスタンスを取得する。
		/// </summary>
		/// <param name="argBaseName">書リポジトリの基本情報ファイル名の名称。</param>
		/// <param name="argMapEnvironment">メモリ上の証明書リポジトリ格納領域。</param>
		/// <returns>証明書リポジトリ登録情報格納インスタンス</returns>
		/// <since>4.0</since>
		public static EbCertificatePathProperties GetInstance(string argBaseName, Dictionary<string, object> argMapEnvironment)
		{
			// Every call builds a fresh instance with nothing cached. Each call re-reads the debug
			// flags and, in file mode, reopens the property file.
			return new EbCertificatePathProperties(argBaseName, argMapEnvironment);
		}	// method

		/// <summary>
		/// 証明書リポジトリの登録情報の初期化を行う。
		/// </summary>
		/// <param name="argBaseName">証明書リポジトリの基本情報ファイル名の名称。</param>
		/// <param name="argMapEnvironment">メモリ上の証明書リポジトリ格納領域。</param>
		/// <exception cref="System.IO.FileNotFoundException">
		/// 属性定義ファイルの取得に失敗した場合。
		/// </exception>
		/// <exception cref="EbEncryptionException">
		/// 証明書の読込の処理に失敗した場合。
		/// </exception>
		/// <since>3.5</since>
		internal void LoadProperties(string argBaseName, Dictionary<string, object> argMapEnvironment)
		{
			// The environment supplies the debug switches copied below. GetCertsHomePath also
			// reads env later.
			this.env = EbEncryptionEnvironment.GetInstance(className);
			
			// The four flags are copied into fields once, so the logging level of this instance is
			// fixed at construction.
			isDebugOn = env.IsDebugOn();
			isDebugTrace = env.IsDebugTrace();
			isDebugPrint = env.IsDebugPrint();
			isDebugDetail = env.IsDebugDetail();
			
			// baseName is set before the early returns, so GetBaseName, Debug and ToString see it
			// in every mode. GetUri(X509Certificate2) compares it with "crls" to choose CRL keys
			// over certificate keys.
			this.baseName = argBaseName;

			//for Tools is not LoadFile
			if( argBaseName.Equals( Tool ) )
				return;

			// 証明書リポジトリ格納領域（メモリ上の登録情報）
			// 値が渡された場合。
			if( argMapEnvironment != null )
			{
				// 証明書リポジトリ格納領域（メモリ上の登録情報）を格納する。
				this.mapEnvironment = argMapEnvironment;
				// In memory mode the properties field stays null. Get therefore branches on
				// mapEnvironment, and ParseUrlPoint, which reads properties directly, needs a
				// file-backed instance.
				return;
			}


			//属性定義ファイルの取得を行う。
			try
			{
				// This is reached only when no map was given and the base name is not "tool". The
				// environment exception is converted into FileNotFoundException carrying only its
				// message.
				properties = new ResourceBundleDataAccess(argBaseName);
			}
			catch (jp.or.telredor.ebidfw.common.exception.EnvironmentException e)
			{
				//属性定義ファイルの取得に失敗した場合、
				//FileNotFoundExceptionをスローする。
				throw new System.IO.FileNotFoundException(e.GetMessage());
			}
		}	// method

		/// <summary>
		/// 指定したエントリの登録情報を取得する。
		/// </summary>
		/// <param name="argEntryDN">エントリのDN</param>
		/// <returns>登録情報。登録されていない場合はnull。</returns>
		public object Get(String argEntryDN)
		{
			// The whole argument goes through EncodeDN before the lookup, so stored keys are
			// expected in their encoded, upper-cased form. No default value is passed, so a
			// missing entry yields null.
			return Get(EncodeDN(argEntryDN), null);
		}	// method

		public Object Get(string argKey, String argDefaultValue)
		{
			// val stays null when memory mode finds no matching key; argDefaultValue is never
			// consulted in that mode.
			object val = null;

			//属性定義ファイルから読み込んだ場合は、その登録情報を取得する。
			if (mapEnvironment == null)
			{
				// In file mode the property source answers the lookup and supplies argDefaultValue
				// for a missing key.
				val = properties.GetEnvironment(argKey, argDefaultValue);
			}
			//メモリ上の証明書リポジトリ格納領域（メモリ上の登録情報）を取得する。
			else if (mapEnvironment.ContainsKey(argKey))
			{
				// In memory mode the stored object is returned unchanged. When the map came from
				// CreateProperties, that object is an X509Certificate2 or an X509Crl.
				val = mapEnvironment[argKey];
			}

			// The log line is written only at detail level and records the key, not the value
			// found.
			if (isDebugDetail)
			{
				Debug("Get(string,string)", "memory key=" + argKey);
			}

			return val;
		}

		/// <summary>
		/// 指定したエントリのURIを取得する。
		/// </summary>
		/// <param name="argEntryDN">エントリのDN</param>
		/// <returns>指定したエントリのURI。</returns>
		/// <since>3.5</since>
		public string GetUri(string argEntryDN)
		{
			if (isDebugDetail)
			{
				Debug("GetUri(string)", "memory argEntryDN=" + argEntryDN);
			}

			// No repository lookup happens here; the URI is simply the EncodeDN form of the
			// string. For example, "cn=Foo,o=Bar" becomes "CN%3DFOO%2CO%3DBAR", and LoadCert and
			// LoadCRL use that string directly as the map key.
			return EncodeDN(argEntryDN);
		}	// method

		/// <summary>
		/// 指定した公開鍵証明書のURIを取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>指定した公開鍵証明書のURI。取得できなかった場合は、nullを返す。</returns>
		/// <exception cref="EbEncryptionException">証明書利用主体者のDNの取得に失敗した場合。</exception>
		/// <since>3.5</since>
		/// <seealso cref="EbPublicKeyCertificateService"/>
		public string GetUri(X509Certificate2 argCert)
		{
			if (isDebugTrace)
			{
				Debug("GetUri(X509Certificate2)", "START");
			}

			// The certificate is wrapped in EbX509Certificate before any key work, so the helpers
			// below work on the same wrapper type that Convert returns elsewhere.
			X509Certificate2 newCrt = Convert(argCert);
			int idx = 0;
			List<string> codes = null;

			// An instance built for the "crls" base name resolves a certificate to its CRL entry
			// keys. Any other base name resolves it to the keys of its issuer's certificate.
			if (!GetBaseName().Equals(Crls))
			{
				// 公開鍵証明書の発行者の場合
				// 公開鍵証明書を参照する
				codes = GetCertUriKeyList(newCrt);
			}
			else
			{
				// 認証局自体の失効リスト情報の場合
				try
				{
					// In CRL mode, certificates that EbCertificateProfile.IsMojCertificate
					// recognises return null here before any keys are built. An encoding failure
					// during the check is rethrown as EbEncryptionException.
					if( EbCertificateProfile.IsMojCertificate( newCrt ) )
					{
						// 註：
						// 法務省認証局証明書は含まれるCDPとIDPが異なるので、
						// ここでスキップしGetIssuingDistributionPoint()で処理する。
						if (isDebugTrace)
						{
							Debug("GetUri(X509Certificate2)", "SKIPS Moj cert");
						}
						
						return null;
					}
				}
				catch( CertificateEncodingException ex )
				{
					throw new EbEncryptionException( "GetUri(X509Certificate2) Moj check failed:" + ex.Message, ex );
				}
			
				// 認証局自体の失効リスト情報の有効または失効確認
				// 認証局の失効リストを参照する
				codes = GetCrlUriKeyList(newCrt);
			}

			// 登録情報を確認する
			string uri = null;
			// i and idx advance together, so candidate keys are tried in list order. The first
			// non-null result from GetUri(string) ends the search, and an empty key list leaves
			// uri null.
			for (int i = 0; i < codes.Count; i++, idx++)
			{
				uri = GetUri(codes[idx]);
				if (uri != null)
				{
					break;
				}
			}

			if (isDebugTrace)
			{
				Debug("GetUri(X509Certificate2)", "END uri=" + uri);
			}
			return uri;
		}

		/// <summary>
		/// 指定した公開鍵証明書の失効リスト配布点のエントリのURIを取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>指定した公開鍵証明書のURIのリスト。</returns>
		/// <exception cref="EbEncryptionException">証明書利用主体者のDNの取得に失敗した場合。</exception>
		/// <since>3.5</since>
		internal List<string> GetCrlUriKeyList(X509Certificate2 argCert)
		{
			if (isDebugTrace)
			{
				Debug("GetCertUriKeyList(X509Certificate2)", "START");
			}

			// prefixDN starts as an empty string, so the exception message below still has a value
			// if reading the distribution point fails.
			string prefixDN = "";
			string certKind = "";
			List<string> keyIdentifierList = null;

			// 認証局の場合
			if (IsBasicConstraints(argCert.Extensions))
			{
				// For a CA certificate the "ARL" kind goes between the key pattern and the
				// counter. A CA therefore probes keys such as "prefix...ARL.1", while an
				// end-entity certificate probes "prefix....1".
				certKind = "ARL";
			}

			// Only the first distribution point is used. Because argIsUsedIssuerDN is true, a
			// missing extension or a point with no usable name falls back to the issuer DN instead
			// of throwing.
			try
			{
				//公開鍵証明書の発行者のcdp情報を読み出す
				prefixDN = GetCRLDistributionPoints(argCert, true)[0];
				// for LDAPURI format
				if (EbLdapURI.IsLdapURI(prefixDN))
				{
					// An LDAP URI is reduced to its DN part, so the key prefix has the same DN
					// form as a directory-name distribution point.
					EbLdapURI ldapURI = new EbLdapURI(prefixDN);
					ldapURI.Parse();
					prefixDN = ldapURI.GetDN();
				}

				// 対応するハッシュ値を読み出す
				keyIdentifierList = GetCrlKeyIdentifiers(prefixDN, argCert.Extensions, certKind);
			}
			catch (Exception ex)
			{
				// Any failure in the block above is rewrapped together with the prefix that was
				// being processed, including an LDAP URI parse error or a key-probe failure.
				throw new EbEncryptionException("GetCertUriKeyList(X509Certificate2) uri format error:" + prefixDN + ":" + ex.Message, ex);
			}

			// Each result is the prefix plus a counted suffix. For example, prefix "CN=CA" with
			// suffix ".AA...1" gives "CN=CA.AA...1", which GetUri(string) later encodes as a
			// whole.
			List<string> uriKeyIdentifiersList = new List<string>();
			foreach (String param in keyIdentifierList)
			{
				string keyIdentifier = prefixDN + param;
				uriKeyIdentifiersList.Add(keyIdentifier);
			}

			return uriKeyIdentifiersList;
		}

		/// <summary>
		/// 指定した公開鍵証明書の発行者のエントリのURIを取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>指定した公開鍵証明書のURIのリスト。</returns>
		/// <since>3.5</since>
		internal List<string> GetCertUriKeyList(X509Certificate2 argCert)
		{
			if (isDebugTrace)
			{
				Debug("GetCertUriKeyList(X509Certificate2)", "START");
			}

			// DNを取得する
			X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(argCert);

			IDictionary oids = X509Name.RFC2253Symbols;
			// The issuer DN is used as the prefix. It matches the subject-DN prefix under which
			// GetEntryDNwithKind files the certificate that issued argCert.
			string prefixDN = PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids);

			// 対応するハッシュ値を読み出す。
			List<string >keyIdentifierList =GetForwardKeyIdentifiers(prefixDN, argCert.Extensions);

			// The concatenation is the same as in GetCrlUriKeyList. For example, issuer "CN=CA"
			// plus "..AA..1" gives "CN=CA..AA..1".
			List<string> uriKeyIdentifiersList = new List<string>();
			foreach (String param in keyIdentifierList)
			{
				string keyIdentifier = prefixDN + param;
				uriKeyIdentifiersList.Add(keyIdentifier);
			}

			if (isDebugTrace)
			{
				Debug("GetCertUriKeyList(X509Certificate2)", "END");
			}

			return uriKeyIdentifiersList;
		}	// method


		/// <summary>
		/// base名を取得する。
		/// </summary>
		/// <returns>
		/// baseName
		/// </returns>
		public string GetBaseName()
		{
			// Returns the base name given to LoadProperties, including "tool".
			return baseName;
		}

		internal string ParseUrlPoint(string argUrlPoint, string argDN)
		{
			// A null or blank base URL returns null before any property lookup.
			if (argUrlPoint == null || argUrlPoint.Trim().Length == 0)
			{
				return null;
			}

			string value = null;

			// uri
			string uri = EncodeDN(argDN);
			// The DN is encoded exactly as Get(string) would encode it, and the value is read from
			// the file-backed properties. The value found is a relative path that gets appended to
			// the base URL.
			value = properties.GetEnvironment(uri, value);
			if (isDebugPrint)
			{
				Debug("ParseUrlPoint(string,string)", "key=" + uri + " value=" + value);
			}

			// A missing or blank property value yields null rather than the bare base URL.
			if (value == null || value.Trim().Length == 0)
			{
				return null;
			}

			// For example, base "repo" with value "ca.crl" gives "repo/ca.crl". A base that
			// already ends in "/" does not get a second slash.
			if( !argUrlPoint.EndsWith( "/" ) )
			{
				argUrlPoint += "/";
			}
			return argUrlPoint + value;
		}

		/// <summary>
		/// 指定したエントリのCRLの読込を行う。
		/// 証明書の署名値検証処理で必要となるCRLの読込時に使用する。
		/// </summary>
		/// <param name="argIssuerDN">発行者のDN</param>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>3.5</since>
		public List<string> GetCrlKeyIdentifiers(string argIssuerDN, X509ExtensionCollection argExtension)
		{
			// An empty kind means the counter follows the pattern directly. The catch-all pattern
			// then probes "....1", "....2" and so on.
			return GetCrlKeyIdentifiers(argIssuerDN, argExtension, "");
		}	// method

		/// <summary>
		/// 指定したエントリのCRLの読込を行う。
		/// CRLの読込時に使用する。
		/// </summary>
		/// <param name="argIssuerDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>4.0</since>
		public List<string> GetCrlKeyIdentifiers(string argIssuerDN, X509ExtensionCollection argExtension, string argKind)
		{
			// For each pattern, counters 1, 2, ... are probed in order, and probing stops at the
			// first missing number. The repository must therefore number duplicates contiguously
			// from 1, because a gap at n hides n+1 and above. For example, entries ".AA...1" and
			// ".AA...2" are both returned when ".AA...3" is absent.
			List<string> keyList = new List<string>();
			foreach (String param in GetCrlKeyIdentifier(argExtension))
			{
				// The loop bound is never reached in practice; the loop ends at the first counter
				// that Get cannot resolve.
				for (int j = 1; j < 0x7fffffff; j++)
				{
					if (Get(argIssuerDN + param + argKind + "." + j) == null)
					{
						break;
					}
					keyList.Add(param + argKind + "." + j);
				}
			}

			return keyList;
		}	// method

		/// <summary>
		/// 指定したエントリのCRLの読込を行う。
		/// 証明書の署名値検証処理で必要となるCRLの読込時に使用する。
		/// </summary>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>3.5</since>
		/// <seealso cref="GetAuthorityKeyIdentifier(X509ExtensionCollection)"/>
		public List<string> GetCrlKeyIdentifier(X509ExtensionCollection argExtension)
		{
			List<string> keyList = new List<string>();

			//拡張情報が失効リストの拡張情報の場合
			if (argExtension == null)
			{
				// A null collection yields only the catch-all "..." pattern, with both key-ID
				// slots empty.
				keyList.Add("...");
				return keyList;
			}

			//失効リストの認証局鍵IDと当該公開鍵証明書の認証局鍵IDを取得する。
			string authorityKey = GetAuthorityKeyIdentifier(argExtension);

			//失効リストの認証局鍵IDの存在しないか判定する。
			if (authorityKey.Equals(""))
			{
				//当該失効リストは自己署名の失効リストであることを表す属性値を追加する。
				keyList.Add("...");
			}
			else
			{
				// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B..
				keyList.Add("." + authorityKey + "..");

				// CRL自体の登録されているか確認できない場合は、自己の認証局公開鍵証明書の登録位置を確認する。
				// 自己の認証局公開鍵証明書の登録位置
				// １つ目...
				keyList.Add("...");
			}

			// With authority key ID "AA" the result is [".AA..", "..."], so the specific pattern
			// is tried before the catch-all. Without an authority key ID the result is ["..."]
			// alone.
			return (keyList);
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// High効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">発行者のDN</param>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>3.5</since>
		public List<string> GetForwardKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension)
		{
			// With an empty kind, the forward keys end as pattern plus ".n", for example
			// "..AA..1".
			return GetForwardKeyIdentifiers(argEntryDN, argExtension, "");
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// High効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>4.0</since>
		public List<string> GetForwardKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension, string argKind)
		{
			// This is the same contiguous-counter probing as GetCrlKeyIdentifiers, applied to the
			// single forward pattern. Each probe passes DN + pattern + kind + ".n" to Get.
			List<string> keyList = new List<string>();

			foreach (String param in GetForwardKeyIdentifier(argExtension))
			{
				for (int j = 1; j < int.MaxValue; j++)
				{
					if (Get(argEntryDN + param + argKind + "." + j) == null)
					{
						break;
					}
					keyList.Add(param + argKind + "." + j);
				}
			}

			return keyList;
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// Middle効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">発行者のDN</param>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>3.5</since>
		public List<string> GetReverseKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension)
		{
			// With an empty kind, the reverse keys end as pattern plus ".n", for example
			// ".BB.AA..1".
			return GetReverseKeyIdentifiers(argEntryDN, argExtension, "");
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// Middle効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>4.0</since>
		public List<string> GetReverseKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension, string argKind)
		{
			// Probing is the same as for the forward patterns. The returned suffixes keep the
			// order of GetReverseKeyIdentifier, then the counter order.
			List<string> keyList = new List<string>();

			foreach (String param in GetReverseKeyIdentifier(argExtension))
			{
				for (int j = 1; j < int.MaxValue; j++)
				{
					if (Get(argEntryDN + param + argKind + "." + j) == null)
					{
						break;
					}
					keyList.Add(param + argKind + "." + j);
				}
			}

			return keyList;
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// Low効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">発行者のDN</param>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>3.5</since>
		public List<string> GetCurrentKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension)
		{
			// With an empty kind, the current-key patterns end as pattern plus ".n", for example
			// ".BB...1".
			return GetCurrentKeyIdentifiers(argEntryDN, argExtension, "");
		}	// method

		/// <summary>
		/// 指定したエントリの公開鍵証明書の署名値検証時のPublicKey取得の読込を行う。
		/// Low効率で読込を行う。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>該当するハッシュ値を含むURI(DNハッシュ値)のリスト。</returns>
		/// <since>4.0</since>
		public List<string> GetCurrentKeyIdentifiers(string argEntryDN, X509ExtensionCollection argExtension, string argKind)
		{
			// Probing is the same as for the forward patterns, applied to the subject-key and
			// catch-all patterns from GetCurrentKeyIdentifier.
			List<string> keyList = new List<string>();

			foreach (String param in GetCurrentKeyIdentifier(argExtension))
			{
				for (int j = 1; j < int.MaxValue; j++)
				{
					if (Get(argEntryDN + param + argKind + "." + j) == null)
					{
						break;
					}
					keyList.Add(param + argKind + "." + j);
				}
			}

			return keyList;
		}	// method

		/// <summary>
		/// トラストカスケードの利用を行っている場合、カスケード元の証明書のパス
		/// を取得する。
		/// </summary>
		/// <param name="argKey">認証局公開鍵証明書ファイルが保存された環境値を表す属性キー名</param>
		/// <param name="argDefaultHome">属性キー名が指定されていない場合の初期値</param>
		/// <returns>目的とする証明書リポジトリのRoot</returns>
		public string GetCertsHomePath(string argKey, string argDefaultHome)
		{
			// An empty starting value means that an unset argDefaultHome variable makes the result
			// null, because that comes from Environment.GetEnvironmentVariable.
			string certsHomePath = "";

			//トラストカスケードの利用を行っているか検査する。
			string temp = env.GetEnvironment(argKey, "");

			// A non-blank environment value overrides the default. The literal "USERPROFILE" is
			// then itself expanded as an environment variable, while any other value is used as a
			// path as given.
			if (temp != null && temp.Trim().Length > 0)
			{
				//トラストカスケードの利用を行っている場合
				certsHomePath = temp;

				if (certsHomePath.Equals(UserHome))
				{
					certsHomePath = Environment.GetEnvironmentVariable(certsHomePath);
				}
			}
			else
			{
				//トラストカスケードの利用を行っていない場合
				certsHomePath = Environment.GetEnvironmentVariable(argDefaultHome);
			}

			return certsHomePath;
		}	// method

		/// <summary>
		/// 指定した公開鍵証明書主体者のエントリのDNの取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書情報</param>
		/// <returns>指定した公開鍵証明書の所有者のエンコードされたDN。</returns>
		/// <exception cref="EbEncryptionException">DNの取得に失敗した場合。</exception>
		/// <remarks>
		/// Created on 2009/07/10
		/// </remarks>
		/// 
		/// <since>3.5</since>
		/// 
		/// <seealso cref="EncodeDN(string)"/>
		public string GetEntryDNwithKind(X509Certificate2 argCert)
		{
			// The wrapped copy is used only to determine the kind; the DNs below are read from the
			// argument as passed.
			X509Certificate2 newCrt = Convert(argCert);

			X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(argCert);

			IDictionary oids = X509Name.RFC2253Symbols;
			// By default the subject DN is the entry, because that is where other certificates'
			// forward keys look for their issuer.
			string aaa = PrincipalUtilities.GetSubjectX509Principal(bcCrt).ToString(true, oids);

			string kind = GetCertificateKind(newCrt);

			// A BY_CA certificate is filed under its issuer's DN instead of its own subject DN.
			if (kind.Equals(IssuedByThisCa))
			{
				string bbb = PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids);
				aaa = bbb;
			}

			// The chosen DN is stored in encoded form, for example "CN=CA" becomes "CN%3DCA".
			string prefixDN = EncodeDN(aaa);
			return prefixDN;
		}	// method

		/// <summary>
		/// 指定した失効リストの公開鍵証明書のエントリのDNの取得する。
		/// </summary>
		/// <param name="argCrl">失効リスト情報</param>
		/// <returns>指定した失効リストのエンコードされたDN。</returns>
		/// <exception cref="EbEncryptionException">DNの取得に失敗した場合。</exception>
		/// <since>3.5</since>
		/// <seealso cref="EncodeDN(string)"/>
		public string GetEntryDNwithKind(X509Crl argCrl)
		{
			if (isDebugTrace)
			{
				Debug("GetEntryDNwithKind(X509Crl)", "START");
			}
			
			// The CRL is wrapped in EbX509CRL before its issuing distribution point is read.
			X509Crl newCrl = Convert(argCrl);

			try
			{
				// Only the first name from the issuing distribution point is used. Because
				// argIsUsedIssuerDN is true, a CRL without a usable point falls back to its issuer
				// DN.
				string prefixDN = GetIssuingDistributionPoint(newCrl, true)[0];
				if (isDebugPrint)
				{
					Debug("GetEntryDNwithKind(X509Crl)", "original issuingPoint=" + prefixDN);
				}
				
				// for LDAPURI format
				if (EbLdapURI.IsLdapURI(prefixDN))
				{
					// An LDAP URI is reduced to its DN part so the entry key matches the DN-based
					// prefix that GetCrlUriKeyList builds from the distribution point.
					EbLdapURI ldapURI = new EbLdapURI(prefixDN);
					ldapURI.Parse();
					prefixDN = ldapURI.GetDN();
				}

				prefixDN = EncodeDN(prefixDN);
				if (isDebugPrint)
				{
					Debug("GetEntryDNwithKind(X509Crl)", "encoded issuingPoint=" + prefixDN);
				}
				
				if (isDebugTrace)
				{
					Debug("GetEntryDNwithKind(X509Crl)", "END");
				}
				
				return prefixDN;
			}
			catch (UriFormatException e)
			{
				// Both URI-format and CRL parse errors are logged and then rethrown as
				// EbEncryptionException with the original as the inner exception.
				logger.Error(e);
				throw new EbEncryptionException(e.Message, e);
			}
			catch (CrlException e)
			{
				logger.Error(e);
				throw new EbEncryptionException(e.Message, e);
			}
		}	// method

		/// <summary>
		/// 指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>3.5</since>
		public List<string> GetKeyIdentifier(X509Certificate2 argCert)
		{
			List<string> keyList = new List<string>();

			//公開鍵証明書の拡張情報が取得できなかった場合
			if (argCert == null)
			{
				// A null certificate yields only the catch-all "..." pattern.
				keyList.Add("...");
				return keyList;
			}

			X509Certificate2 newCrt = Convert(argCert);

			//認証局鍵IDと当該公開鍵証明書の主体者鍵識別子を取得する。
			string authorityKey = GetAuthorityKeyIdentifier(newCrt.Extensions);
			// Both IDs are upper-case hex, or "" when the extension is missing.
			string subjectKey = GetSubjectKeyIdentifier(newCrt.Extensions);

			X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(newCrt);
			IDictionary oids = X509Name.RFC2253Symbols;
			// A certificate counts as self-issued when its issuer and subject DN strings are
			// equal.
			bool bIssuer = PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids)
						== PrincipalUtilities.GetSubjectX509Principal(bcCrt).ToString(true, oids);

			if (bIssuer)
			{
				//認証局の場合

				if (authorityKey.Equals(""))
				{
					if (!subjectKey.Equals(""))
					{
						// A self-issued certificate with subject ID "BB" and no authority ID gets
						// [".BB.BB.", "..BB.", ".BB..", "..."]. The "..BB." entry is the pattern
						// that a child's forward lookup builds from authority ID "BB".
						keyList.Add("." + subjectKey + "." + subjectKey + ".");	// subject, subject !!
						keyList.Add(".." + subjectKey + ".");	// !issuer, subject
						keyList.Add("." + subjectKey + "..");	// !issuer, subject			
						// 自己の認証局公開鍵証明書の登録位置
						keyList.Add("...");
					}
					else
					{
						// 自己の認証局公開鍵証明書の登録位置
						keyList.Add("...");
					}
				}
				else
				{
					// For a self-issued certificate with authority ID "AA" and subject ID "BB",
					// the patterns are [".AA.BB.", "..BB.", ".AA..", "..."]. With an empty subject
					// ID only ".AA.." and "..." are produced.
					keyList.Add("." + authorityKey + "." + subjectKey + ".");	// subject, subject !!
					keyList.Add(".." + subjectKey + ".");	// issuer, subject
					if (!subjectKey.Equals(""))
					{
						keyList.Add("." + authorityKey + "..");	// issuer, subject			
						// 自己の認証局公開鍵証明書の登録位置
						keyList.Add("...");
					}
				}
			}
			else
			{
				//認証局でない公開鍵証明書の場合
				keyList.Add("." + authorityKey + "." + subjectKey + ".");	// issuer, issuer
				// For a certificate with authority ID "AA" and subject ID "BB" that is not
				// self-issued, the patterns are [".AA.BB.", "..BB.", ".AA..", "..."], in that
				// order.
				keyList.Add(".." + subjectKey + ".");	// !issuer, issuer
				keyList.Add("." + authorityKey + "..");	// issuer, !issuer			
				// 自己の認証局公開鍵証明書の登録位置
				keyList.Add("...");
			}

			return (keyList);
		}	// method

		/// <summary>
		/// 指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>4.0</since>
		public List<string> GetKeyIdentifierWithKind(X509Certificate2 argCert)
		{
			// The kind is appended after the pattern and before any counter. For example,
			// ".AA.BB." with kind "LINK" becomes ".AA.BB.LINK", matching the argKind slot in the
			// Get*KeyIdentifiers probes.
			List<string> keyList = GetKeyIdentifier(argCert);

			// The kind is computed from the argument itself; GetCertificateKind wraps it again
			// internally.
			string certKind = GetCertificateKind(argCert);
			if (!certKind.Equals(""))
			{
				for (int i = 0; i < keyList.Count; i++)
				{
					string keyID = keyList[i];
					keyList[i] = keyID + certKind;
				}
			}

			return keyList;
		}	// method

		/// <summary>
		/// 指定した認証局自体の失効リスト情報のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argCrl">失効リスト情報</param>
		/// <returns>指定した失効リスト情報のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>3.5</since>
		public List<string> GetKeyIdentifier(X509Crl argCrl)
		{
			List<string> keyList = new List<string>();

			//公開鍵証明書の拡張情報が取得できなかった場合
			if (argCrl == null)
			{
				// A null CRL yields only the catch-all pattern.
				keyList.Add("...");
				return keyList;
			}

			X509Crl newCrl = Convert(argCrl);

			//認証局鍵ID（公開鍵情報のハッシュ値）を取得するため、
			//失効リストの拡張情報を変換する。
			X509ExtensionCollection argExtension = new X509ExtensionCollection();
			
			// The CRL's own extensions are copied from its TBS structure into a .NET
			// X509ExtensionCollection so that GetAuthorityKeyIdentifier can read them like a
			// certificate's extensions.
			X509Extensions extensionValues = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(newCrl.GetTbsCertList())).Extensions;
			IEnumerator oids = extensionValues.ExtensionOids.GetEnumerator();
			while (oids.MoveNext())
			{
				DerObjectIdentifier oid = (DerObjectIdentifier)oids.Current;
				BcX509Extension ostring = extensionValues.GetExtension(oid);
				// Each copy keeps the OID, the inner octet bytes and the critical flag of the
				// original extension.
				X509Extension extension = new X509Extension(oid.ToString(), ostring.Value.GetOctets(), ostring.IsCritical);
				argExtension.Add(extension);
			}

			// 拡張情報が失効リストの拡張情報の場合
			string authorityKey = GetAuthorityKeyIdentifier(argExtension);

			// 失効リストの認証局鍵IDの存在しないか判定する。
			if (authorityKey.Equals(""))
			{
				// 当該失効リストは自己署名の失効リストであることを表す属性値を追加する。
				keyList.Add("...");
			}
			else
			{
				// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B..
				keyList.Add("." + authorityKey + "..");

				// CRL自体の登録されているか確認できない場合は、自己の認証局公開鍵証明書の登録位置を確認する。
				// 自己の認証局公開鍵証明書の登録位置
				// １つ目...
				keyList.Add("...");
			}

			// The result is [".AA..", "..."] when the CRL has authority ID "AA", otherwise
			// ["..."]. This is the same shape GetCrlKeyIdentifier produces for certificates, so
			// both sides agree on the pattern.
			return (keyList);
		}	// method

		/// <summary>
		/// 指定した認証局自体の失効リスト情報のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argCrl">失効リスト情報</param>
		/// <returns>指定した失効リスト情報のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>4.0</since>
		public List<string> GetKeyIdentifierWithKind(X509Crl argCrl)
		{
			// For CRLs the kind suffix is "ARL" or empty, so ".AA.." becomes ".AA..ARL" for a CRL
			// that contains only CA certificates.
			List<string> keyList = GetKeyIdentifier(argCrl);

			// GetCrlKind receives the original CRL, not a wrapped copy.
			string crlKind = GetCrlKind(argCrl);
			if (!crlKind.Equals(""))
			{
				for (int i = 0; i < keyList.Count; i++)
				{
					string keyID = keyList[i];
					keyList[i] = keyID + crlKind;
				}
			}

			return (keyList);
		}	// method

		/// <summary>
		/// 指定した拡張情報のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argExtension">X509情報</param>
		/// <returns>指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>3.5</since>
		/// <seealso cref="GetAuthorityKeyIdentifier(X509ExtensionCollection)"/>
		/// <seealso cref="GetSubjectKeyIdentifier(X509ExtensionCollection)"/>
		public List<string> GetForwardKeyIdentifier(X509ExtensionCollection argExtension)
		{
			List<string> keyList = new List<string>();

			//拡張情報が失効リストの拡張情報の場合
			if (argExtension == null)
			{
				// A null collection yields only the catch-all pattern.
				keyList.Add("...");
				return keyList;
			}

			//認証局鍵IDと当該公開鍵証明書の主体者鍵識別子を取得する。
			string authorityKey = GetAuthorityKeyIdentifier(argExtension);
			string subjectKey = GetSubjectKeyIdentifier(argExtension);

			if (!authorityKey.Equals(""))
			{
				// When the authority ID is present the single pattern is "..AKI.", which equals
				// "..SKI." when the two IDs match. The authority ID goes in the subject slot,
				// where GetKeyIdentifier files the issuing certificate's own subject ID.
				if (authorityKey.Equals(subjectKey))
				{
					// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
					keyList.Add(".." + subjectKey + ".");
				}
				else
				{
					// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
					keyList.Add(".." + authorityKey + ".");
				}
			}
			else
			{
				// With no authority ID this comparison holds only when the subject ID is also
				// empty, which gives "...".
				if (authorityKey.Equals(subjectKey))
				{
					keyList.Add("...");
				}
				else
				{
					// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
					keyList.Add(".." +subjectKey + ".");
				}
			}

			// Exactly one pattern is returned. For example, authority "AA" with subject "BB" gives
			// "..AA.", no authority with subject "BB" gives "..BB.", and no IDs at all gives
			// "...".
			return keyList;
		}	// method

		/// <summary>
		/// 指定した拡張情報のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argExtension">X509情報</param>
		/// <returns>指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>3.5</since>
		/// <seealso cref="GetAuthorityKeyIdentifier(X509ExtensionCollection)"/>
		/// <seealso cref="GetSubjectKeyIdentifier(X509ExtensionCollection)"/>
		public List<string> GetReverseKeyIdentifier(X509ExtensionCollection argExtension)
		{
			List<string> keyList = new List<string>();

			//拡張情報が失効リストの拡張情報の場合
			if (argExtension == null)
			{
				// A null collection yields only the catch-all pattern.
				keyList.Add("...");
				return keyList;
			}

			//認証局鍵IDと当該公開鍵証明書の主体者鍵識別子を取得する。
			string authorityKey = GetAuthorityKeyIdentifier(argExtension);
			string subjectKey = GetSubjectKeyIdentifier(argExtension);

			if (!authorityKey.Equals(""))
			{
				if (authorityKey.Equals(subjectKey))
				{
					// When the two IDs are equal the authority slot is blanked. A certificate with
					// "BB" for both therefore yields only ".BB..".
					authorityKey = "";
				}
				// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B. .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
				keyList.Add("." + subjectKey + "." + authorityKey + ".");
				// The second, subject-only pattern is added only when both IDs are present and
				// different. For example, authority "AA" with subject "BB" gives [".BB.AA.",
				// ".BB.."].
				if (!authorityKey.Equals("") && !subjectKey.Equals(""))
				{
					// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
					keyList.Add("." + subjectKey + "..");
				}
			}
			else
			{
				// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B.
				keyList.Add("." + subjectKey + "." + authorityKey + ".");
			}

			// With no authority ID the list holds a single ".SKI.." pattern, or "..." when the
			// subject ID is empty too.
			return keyList;
		}	// method

		/// <summary>
		/// 指定した拡張情報のハッシュ値（公開鍵、DNハッシュ値）を取得する。
		/// </summary>
		/// <param name="argExtension">X509情報</param>
		/// <returns>指定した公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）。</returns>
		/// <since>3.5</since>
		/// <seealso cref="GetSubjectKeyIdentifier(X509ExtensionCollection)"/>
		public List<string> GetCurrentKeyIdentifier(X509ExtensionCollection argExtension)
		{
			List<string> keyList = new List<string>();

			//拡張情報が失効リストの拡張情報の場合
			if (argExtension == null)
			{
				// A null collection yields only the catch-all pattern.
				keyList.Add("...");
				return keyList;
			}

			//当該公開鍵証明書の主体者鍵識別子を取得する。
			string subjectKey = GetSubjectKeyIdentifier(argExtension);

			// For subject ID "BB" the result is [".BB..", "..."]; the specific pattern comes
			// before the catch-all.
			if (!subjectKey.Equals(""))
			{
				// 主体者鍵識別子の存在する場合は、当該公開鍵証明書に登録されている
				//ハッシュ値を取得する。

				// .H5EEEECED7FBF85F33A101E8934BD48BE76A5DEE6B. 
				keyList.Add("." + subjectKey + "..");

				// 自己の認証局公開鍵証明書の登録位置
				keyList.Add("...");
			}
			else
			{
				// 主体者鍵識別子の存在しない場合は、自己の認証局公開鍵証明書
				//登録位置を確認する。

				// 自己の認証局公開鍵証明書の登録位置
				// １つ目...
				keyList.Add("...");
			}

			return keyList;
		}	// method

		/// <summary>
		/// 指定した拡張情報から認証局鍵IDを取得する。
		/// </summary>
		/// <param name="argExtension">指定した拡張情報</param>
		/// <returns>認証局鍵ID（公開鍵情報のハッシュ値）を取得する。</returns>
		/// <exception cref="EbEncryptionException">認証局鍵IDの取得の処理に失敗した場合。</exception>
		/// <since>3.5</since>
		public string GetAuthorityKeyIdentifier(X509ExtensionCollection argExtension)
		{
			// "" means that either the extension or its key-identifier field is absent. Callers
			// test against "" rather than null.
			string ret = "";

			EbAuthorityKeyIdentifier authorityKeyID = null;

			try
			{
				// Extension parse failures arrive as IOException and are rewrapped as
				// EbEncryptionException.
				authorityKeyID = EbCertificateProfile.GetAuthorityKeyIdentifier(argExtension);

			}
			catch (IOException e)
			{
				throw new EbEncryptionException("IOException", e);
			}

			if (authorityKeyID == null)
			{
				return ret;
			}

			byte[] keyIdentifier = authorityKeyID.GetKeyIdentifier();
			if (keyIdentifier != null)
			{
				try
				{
					// The identifier bytes become a hex string, which is the ID format inside
					// every key pattern.
					ret = Encoder.HexEncode(keyIdentifier);
				}
				catch (EncoderException e)
				{
					throw new EbEncryptionException("EncoderException", e);
				}
			}

			// Upper-casing makes this value comparable with GetSubjectKeyIdentifier output and
			// fits the upper-cased keys that EncodeDN produces.
			return ret.ToUpper();
		}	// method

		/// <summary>
		/// 指定した拡張情報から主体者鍵識別子を取得する。
		/// </summary>
		/// <param name="argExtension">指定した拡張情報</param>
		/// <returns>主体者鍵識別子（公開鍵情報のハッシュ値）を取得する。</returns>
		/// <exception cref="EbEncryptionException">主体者鍵識別子の取得の処理に失敗した場合。</exception>
		/// <since>3.5</since>
		public string GetSubjectKeyIdentifier(X509ExtensionCollection argExtension)
		{
			string ret = "";

			EbSubjectKeyIdentifier subjectKeyIDObj = null;

			try
			{
				// A missing subject key identifier extension gives null here, which becomes "".
				subjectKeyIDObj = EbCertificateProfile.GetSubjectKeyIdentifier(argExtension);
			}
			catch (IOException e)
			{
				throw new EbEncryptionException("IOException", e);
			}

			if (subjectKeyIDObj == null)
			{
				return "";
			}

			byte[] keyIdentifier = subjectKeyIDObj.GetKeyIdentifier();
			if (keyIdentifier != null)
			{
				try
				{
					ret = Encoder.HexEncode(keyIdentifier);
				}
				catch (EncoderException e)
				{
					throw new EbEncryptionException("EncoderException", e);
				}
			}

			// The value is upper-cased like the authority ID, so equality tests between the two
			// IDs behave consistently.
			return ret.ToUpper();
		}	// method

		/// <summary>
		/// 指定したDNをエンコードして、キーデータを生成する。
		/// </summary>
		/// <param name="argDN">DN</param>
		/// <returns>urlエンコードされたDN</returns>
		/// <since>3.5</since>
		public static string EncodeDN(string argDN)
		{
			try
			{
				// Parsing through X509Name normalises attribute names and spacing. An unparsable
				// DN raises ArgumentException.
				X509Name dnName = new X509Name(argDN);

				IDictionary oid2String = X509Name.RFC2253Symbols;
				// The false argument keeps the order of the input, unlike the reversed
				// ToString(true, ...) used when DNs are read from certificates.
				string canonicalDN = dnName.ToString(false, oid2String);
				// The DN is upper-cased before URL encoding, and the result is upper-cased again
				// so the escapes are upper-case too. For example, "CN=Foo,O=Bar" becomes
				// "CN%3DFOO%2CO%3DBAR".
				string encodeStr = HttpUtility.UrlEncode(canonicalDN.ToUpper(), Encoding.GetEncoding("UTF-8")).ToUpper();
				return encodeStr;
			}
			catch (ArgumentException e)
			{
				// The parse error is rethrown as a plain Exception that carries only the message.
				throw new Exception(e.Message);
			}
		}

		/// <summary>
		/// 指定したエンコードされたDNをデコードして、キーデータを生成する。
		/// </summary>
		/// <param name="argEncodedDN">エンコードされたDN</param>
		/// <returns>urlデコードされたDN</returns>
		/// <since>4.0</since>
		public static string DecodeDN(string argEncodedDN)
		{
			// Only the URL encoding is reversed; the upper-casing done by EncodeDN stays. For
			// example, "CN%3DFOO" decodes to "CN=FOO".
			return HttpUtility.UrlDecode(argEncodedDN, Encoding.GetEncoding("UTF-8"));
		}

		/// <summary>
		/// X509Certificate2の公開鍵証明書を変換する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>公開鍵証明書</returns>
		/// <since>3.5</since>
		public static X509Certificate2 Convert(X509Certificate2 argCert)
		{
			// Type names are compared rather than types themselves. Any other certificate gets a
			// new EbX509Certificate wrapper on every call.
			if (argCert.GetType().Name != typeof(EbX509Certificate).Name)
			{
				return new EbX509Certificate(argCert);
			}
			return argCert;
		}

		/// <summary>
		/// 認証局の失効リストを変換する。
		/// </summary>
		/// <param name="argCrl">認証局の失効リスト</param>
		/// <returns>認証局の失効リスト</returns>
		/// <since>3.5</since>
		public static X509Crl Convert(X509Crl argCrl)
		{
			// The same name-based check is applied to CRLs, which are wrapped in EbX509CRL.
			if (argCrl.GetType().Name != typeof(EbX509CRL).Name)
			{
				return new EbX509CRL(argCrl);
			}
			return argCrl;
		}

		/// <summary>
		/// 証明書を読み込む
		/// </summary>
		/// <since>4.0</since>
		public X509Certificate2 LoadCert(string argUri)
		{
			if (isDebugDetail)
			{
				Debug("LoadCert(string)", "memory uri=" + argUri);
			}
			
			object certObj;
			// mapEnvironment is read directly, so the instance must be in memory mode. A missing
			// key leaves certObj null, and the cast then returns null instead of throwing.
			mapEnvironment.TryGetValue(argUri, out certObj);

			// A key that maps to a CRL object makes this cast throw InvalidCastException.
			return (X509Certificate2)certObj;
		}

		/// <summary>
		/// メモリ上の証明書リポジトリ格納領域（メモリ上の登録情報）を取得する。
		/// CRLを読み込む
		/// </summary>
		/// <since>4.0</since>
		public X509Crl LoadCRL(string argUri)
		{
			if (isDebugDetail)
			{
				Debug("LoadCRL(string)", "memory uri=" + argUri);
			}
			
			object crlObj;
			// The lookup is the same as in LoadCert. A missing key returns null, and a certificate
			// stored under the key fails the cast.
			mapEnvironment.TryGetValue(argUri, out crlObj);
			
			return (X509Crl)crlObj;
		}

		/// <summary>
		/// メモリ上の証明書リポジトリを登録する。
		/// </summary>
		/// <since>4.0</since>
		public Dictionary<string, object> CreateProperties(IEnumerator argEnumerator)
		{
			// count numbers the objects from 1. Besides its pattern keys, each object is stored
			// under "...." + count, so "....1", "....2" and so on list every object in order.
			int count = 0;
			// This local dictionary shadows the properties field, so the instance's own store is
			// untouched. The new map is returned to the caller, which can, for example, pass it to
			// GetInstance.
			Dictionary<string, object> properties = new Dictionary<string, object>();

			while (argEnumerator.MoveNext())
			{
				// Each enumerated item must be a DictionaryEntry whose Value is a dictionary with
				// "entryDN", "keyIdentifiers" and "file". That is the same item shape GetObject
				// builds.
				DictionaryEntry entry = (DictionaryEntry)argEnumerator.Current;

				IDictionary data = (IDictionary)entry.Value;

				String entryDN = (String)data["entryDN"];
				List<string> keyIdentifiers = (List<string>)data["keyIdentifiers"];
				Object file = data["file"];

				foreach (String param in keyIdentifiers)
				{
					// Each key takes the first free counter. For example, two objects with DN "D"
					// and pattern "..AA." are stored as "D..AA..1" and "D..AA..2", which gives the
					// contiguous numbering that the Get*KeyIdentifiers probes rely on.
					for (int j = 1; j < int.MaxValue; j++)
					{
						string entryKey = entryDN + param + "." + j;
						if (!properties.ContainsKey(entryKey))
						{
							properties.Add(entryKey, file);
							break;
						}
					}
				}

				count++;

				// Dictionary.Add throws ArgumentException if this sequence key already exists.
				properties.Add("...." + count, file);
			}

			return properties;
		}	// method

		/// <summary>
		/// インスタンス（公開鍵証明書 + 認証局鍵ID + 認証局名 or 主体鍵ID + 主体者名）
		/// の配列を取得する。
		/// <para>
		/// 属性定義ファイルの作成支援ツールやリポジトリ作成方法などの参考に
		/// ご使用ください。
		/// </para>
		/// </summary>
		/// <param name="argList">X509Certificate2またはX509Crlのリスト</param>
		/// <returns>認証局鍵ID + 認証局名 or 主体鍵ID + 主体者名 + 公開鍵証明書</returns>
		/// <since>3.5</since>
		/// <seealso cref="GetEntryDNwithKind(X509Certificate2)"/>
		/// <seealso cref="GetKeyIdentifierWithKind(X509Certificate2)"/>
		public ICollection<Dictionary<string, object>> GetObject(List<object> argList)
		{
			List<Dictionary<string, object>> list = new List<Dictionary<string, object>>();

			// Anything that is not an X509Certificate2 is cast to X509Crl, so an object of any
			// other type throws InvalidCastException.
			foreach (object obj in argList)
			{
				Dictionary<string, object> item = new Dictionary<string, object>();

				string dn = null;
				if (obj is X509Certificate2)
				{
					// A certificate's entry DN is its encoded subject DN, or its issuer DN for
					// BY_CA. A CRL's entry DN comes from its issuing distribution point.
					dn = GetEntryDNwithKind((X509Certificate2)obj);
				}
				else
				{
					dn = GetEntryDNwithKind((X509Crl)obj);
				}

				if (dn != null)
				{
					item.Add("entryDN", dn);

					// 公開鍵証明書のハッシュ値（公開鍵、DNハッシュ値）
					List<string> keyIdentifiers = null;
					if (obj is X509Certificate2)
					{
						// The patterns already include the certificate or CRL kind suffix but no
						// counter; CreateProperties adds the counter.
						keyIdentifiers = GetKeyIdentifierWithKind((X509Certificate2)obj);
					}
					else
					{
						keyIdentifiers = GetKeyIdentifierWithKind((X509Crl)obj);
					}

					// The patterns are copied into a new list before being stored in the item.
					List<string> list2 = new List<string>();
					foreach (string param in keyIdentifiers)
					{
						list2.Add(param);
					}
					item.Add("keyIdentifiers", list2);

					// The original object is stored, not a wrapped copy.
					item.Add("file", obj);

					// 配列に追加する。
					list.Add(item);
				}
			}

			return list;
		}	// method

		/// <summary>
		/// 指定した証明書が認証局かを判定する。
		/// </summary>
		/// <param name="argExtension">拡張情報</param>
		/// <returns>true:公開鍵証明書は認証局である false:認証局でない。</returns>
		/// <since>4.0</since>
		public bool IsBasicConstraints(X509ExtensionCollection argExtension)
		{
			// The extension is looked up by OID. An absent extension means false, so the
			// certificate is treated as a non-CA.
			X509Extension extension = argExtension["2.5.29.19"];	// 2.5.29.19 == basicConstraints

			if (extension == null)
			{
				return false;
			}

			// The raw extension bytes are wrapped in a DER OCTET STRING and re-encoded, so
			// EbBasicConstraints receives that octet-string encoding rather than the bare value.
			DerBoolean entensionIsCritical = DerBoolean.GetInstance(extension.Critical);
			Asn1OctetString entensionValue = new DerOctetString(extension.RawData);
			byte[] certbytes = (new BcX509Extension(entensionIsCritical, entensionValue).Value).GetEncoded();

			try
			{
				EbBasicConstraints comp = new EbBasicConstraints(certbytes);

				// A decoding failure arrives as IOException and is rewrapped as
				// EbEncryptionException.
				return comp.IsCa();
			}
			catch (IOException e)
			{
				throw new EbEncryptionException("IsBasicConstraints(X509ExtensionCollection) basicConstraints encode error", e);
			}
		}	// method

		/// <summary>
		/// 指定した失効リストがユーザ専用のものかを判定する。
		/// </summary>
		/// <param name="argCrl">失効リスト</param>
		/// <returns>true：ユーザ専用のものである false:ユーザ専用のものでない。</returns>
		/// <since>3.5</since>
		public bool IsOnlyContainsUserCerts(X509Crl argCrl)
		{
			DerObjectIdentifier oid = new DerObjectIdentifier("2.5.29.28");	// 2.5.29.28 == issuingDistributionPoint
			// A CRL without an issuing distribution point throws CrlException. GetCrlKind catches
			// this and treats the CRL as non-ARL.
			if (argCrl.GetExtensionValue(oid) == null)
			{
				throw new CrlException("IsOnlyContainsUserCerts(X509Crl) issuingDistributionPoint not found");
			}

			// The extension is re-read from the TBS list, copied into a .NET X509Extension, and
			// then wrapped the same way as in IsBasicConstraints.
			BcX509Extension ostring = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(oid);
			X509Extension extension = new X509Extension(oid.Id, ostring.Value.GetOctets(), ostring.IsCritical);

			DerBoolean entensionIsCritical = DerBoolean.GetInstance(extension.Critical);
			Asn1OctetString entensionValue = new DerOctetString(extension.RawData);
			byte[] certbytes = (new BcX509Extension(entensionIsCritical, entensionValue).Value).GetEncoded();

			try
			{
				EbIssuingDistributionPoint comp = new EbIssuingDistributionPoint(certbytes);
				return comp.IsOnlyContainsUserCerts();
			}
			catch (IOException e)
			{
				throw new EbEncryptionException("IsOnlyContainsUserCerts(X509Crl) issuingDistributionPoint encode error", e);
			}
		}	// method

		/// <summary>
		/// 指定した失効リストが認証局専用のものかを判定する。
		/// </summary>
		/// <param name="argCrl">失効リスト</param>
		/// <returns>true：認証局専用のものである false:認証局専用のものでない。</returns>
		/// <since>3.5</since>
		public bool IsOnlyContainsCACerts(X509Crl argCrl)
		{
			DerObjectIdentifier oid = new DerObjectIdentifier("2.5.29.28");	// 2.5.29.28 == issuingDistributionPoint
			// The rule is the same as in IsOnlyContainsUserCerts: a missing issuing distribution
			// point throws CrlException rather than returning false.
			if (argCrl.GetExtensionValue(oid) == null)
			{
				throw new CrlException("IsOnlyContainsCACerts(X509Crl) issuingDistributionPoint not found");
			}

			BcX509Extension ostring = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(oid);
			X509Extension extension = new X509Extension(oid.Id, ostring.Value.GetOctets(), ostring.IsCritical);

			DerBoolean entensionIsCritical = DerBoolean.GetInstance(extension.Critical);
			Asn1OctetString entensionValue = new DerOctetString(extension.RawData);
			byte[] certbytes = (new BcX509Extension(entensionIsCritical, entensionValue).Value).GetEncoded();

			try
			{
				EbIssuingDistributionPoint comp = new EbIssuingDistributionPoint(certbytes);
				// A true result here is what makes GetCrlKind return "ARL".
				return comp.IsOnlyContainsCACerts();
			}
			catch (IOException e)
			{
				throw new EbEncryptionException("IsOnlyContainsCACerts(X509Crl) issuingDistributionPoint encode error", e);
			}
		}	// method


		/// <summary>
		/// 公開鍵証明書の失効リスト配布点から、失効リストのエントリを探す手掛かりとなる
		/// DNまたはLDAPのURIを取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <param name="argIsUsedIssuerDN">配布点が見つからない場合に証明書のDNを代わりに使う場合true</param>
		/// <returns>DNまたはLDAPのURIのリスト</returns>
		/// <since>4.0</since>
		public List<string> GetCRLDistributionPoints(X509Certificate2 argCert, bool argIsUsedIssuerDN)
		{
			if (isDebugTrace)
			{
				Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "START");
			}
			
			List<string> list = new List<string>();

			// The extension is looked up by the cRLDistributionPoints OID.
			X509Extension ext = argCert.Extensions["2.5.29.31"];

			if (ext == null)
			{
				if (isDebugPrint)
				{
					Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "warning cRLDistributionPoints not found");
				}

				// With the flag set, the issuer DN in reversed RFC 2253 form is returned as the
				// only entry.
				if (argIsUsedIssuerDN)
				{
					X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(argCert);
					IDictionary oids = X509Name.RFC2253Symbols;
					list.Add(PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids));
					return list;
				}
				else
				{
					// This exception is thrown outside the try block and is not wrapped.
					throw new jp.or.telredor.ebidfw.common.exception.CertificateException("cRLDistributionPoints not found");
				}
			}

			DerBoolean entensionIsCritical = DerBoolean.GetInstance(ext.Critical);
			Asn1OctetString entensionValue = new DerOctetString(ext.RawData);
			byte[] certbytes = (new BcX509Extension(entensionIsCritical, entensionValue).Value).GetEncoded();

			try
			{
				EbCRLDistributionPoints comp = new EbCRLDistributionPoints(certbytes);

				// Directory names are collected from every distribution point, in order.
				ArrayList dps = comp.getDistributionPoints();
				//檢查每個dp
				for (int i = 0; i < dps.Count; i++)
				{
					EbGeneralNames gns = ((EbDistributionPoint)dps[i]).GetDistributionPointName().GetFullName();

					//首先考慮取dn
					foreach (Object param in gns.GetDirectoryName())
					{
						String dn = ((EbGeneralName)param).GetName().ToString();
						list.Add(dn);
						if (isDebugPrint)
						{
							Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "dn=" + dn);
						}
					}

					//如果不存在就考慮ldap url
					if (list.Count == 0)
					{
						// URIs are considered only while nothing has been found yet, so once any
						// point gives a DN the URIs of later points are skipped. Only LDAP URIs
						// are kept; other schemes are ignored.
						foreach (Object param in gns.GetUniformResourceIdentifier())
						{
							String dn = ((EbGeneralName)param).GetName().ToString();
							if (EbLdapURI.IsLdapURI(dn))
							{
								list.Add(dn);
								if (isDebugPrint)
								{
									Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "uri=" + dn);
								}
							}
						}
					}
				}	// for

				// DN,URIを見つられなかった場合
				if (list.Count == 0)
				{
					if (isDebugPrint)
					{
						Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "warning cRLDistributionPoints DN or URI not found");
					}

					// The issuer-DN fallback works the same way as for a missing extension.
					if (argIsUsedIssuerDN)
					{
						X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(argCert);
						IDictionary oids = X509Name.RFC2253Symbols;
						list.Add(PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids));
						return list;
					}
					else
					{
						// This exception is not an IOException, so it passes through the catch
						// below unchanged.
						throw new jp.or.telredor.ebidfw.common.exception.CertificateException("DN or URI not found");
					}
				}

				if (isDebugTrace)
				{
					Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "END");
				}
				return list;

			}
			catch (IOException e)
			{
				// Decoding errors are rewrapped with their message.
				throw new EbEncryptionException("cRLDistributionPoints read error:" + e.Message, e);
			}
		}	// method

		/// <summary>
		/// 失効リストが取得できる場所の手掛かりとなるURIを取得します。
		/// </summary>
		/// <param name="argCrl">失効リスト</param>
		/// <param name="argIsUsedIssuerDN">（true or false）</param>
		/// <returns>LDAPのURI</returns>
		/// <since>4.0</since>
		public List<string> GetIssuingDistributionPoint(X509Crl argCrl, bool argIsUsedIssuerDN)
		{
			if (isDebugTrace)
			{
				Debug("GetIssuingDistributionPoint(X509Crl,bool)", "START");
			}
			
			IDictionary oids = X509Name.RFC2253Symbols;
			// The issuer DN is computed first because each fallback below returns it.
			string issuerDN = PrincipalUtilities.GetIssuerX509Principal(argCrl).ToString(true, oids);

			List<string> list = new List<string>();

			DerObjectIdentifier oid = new DerObjectIdentifier("2.5.29.28");	// 2.5.29.28 == issuingDistributionPoint
			// The CRL is checked for the issuingDistributionPoint extension before any decoding.
			if (argCrl.GetExtensionValue(oid) == null)
			{
				if (isDebugPrint)
				{
					Debug("GetIssuingDistributionPoint(X509Crl,bool)", "issuingDistributionPoint not found");
				}

				if (argIsUsedIssuerDN)
				{
					list.Add(issuerDN);
					return list;
				}
				else
				{
					// Without the fallback flag a missing extension throws CrlException, which
					// includes the CRL's string form in the message.
					throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint not found:" + argCrl);
				}
			}

			// The extension is copied and wrapped in the same way as in IsOnlyContainsUserCerts.
			BcX509Extension ostring = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(oid);
			X509Extension extension = new X509Extension(oid.Id, ostring.Value.GetOctets(), ostring.IsCritical);

			DerBoolean entensionIsCritical = DerBoolean.GetInstance(extension.Critical);
			Asn1OctetString entensionValue = new DerOctetString(extension.RawData);
			byte[] certbytes = (new BcX509Extension(entensionIsCritical, entensionValue).Value).GetEncoded();

			try
			{
				EbIssuingDistributionPoint comp = new EbIssuingDistributionPoint(certbytes);

				// A point with no distribution point name also falls back to the issuer DN or
				// throws, depending on the flag.
				EbDistributionPointName dpn = comp.GetDistributionPointName();
				if (dpn == null)
				{
					if (isDebugPrint)
					{
						Debug("GetIssuingDistributionPoint(X509Crl,bool)", "distributionPointName not found");
					}

					if (argIsUsedIssuerDN)
					{
						list.Add(issuerDN);
						return list;
					}
					else
					{
						throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) distributionPointName not found:" + argCrl);
					}
				}

				// Only the full-name form of the point name is read.
				EbGeneralNames gns = dpn.GetFullName();

				//首先考虑取dn
				foreach (Object param in gns.GetDirectoryName())
				{
					String dn = ((EbGeneralName)param).GetName().ToString();
					if (isDebugPrint)
					{
						Debug("GetIssuingDistributionPoint(X509Crl,bool)", "dn=" + dn);
					}

					list.Add(dn);
				}

				//如果不存在就考虑ldap url
				if (list.Count == 0)
				{
					// URIs are used only when no directory name was found, and only LDAP URIs are
					// kept.
					foreach (Object param in gns.GetUniformResourceIdentifier())
					{
						String dn = ((EbGeneralName)param).GetName().ToString();
						// LdapURI型処理
						if (EbLdapURI.IsLdapURI(dn))
						{
							if (isDebugPrint)
							{
								Debug("GetIssuingDistributionPoint(X509Crl,bool)", "uri=" + dn);
							}

							list.Add(dn);
						}
					}
				}

				// DN,URIを見つられなかった場合
				if (list.Count == 0)
				{
					if (isDebugPrint)
					{
						Debug("GetIssuingDistributionPoint(X509Crl,bool)", "issuingDistributionPoint DN or URI not found");
					}

					if (argIsUsedIssuerDN)
					{
						// In this fallback case the method continues to the END trace and the
						// shared return instead of returning early.
						list.Add(issuerDN);
					}
					else
					{
						throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint DN or URI not found :" + argCrl);
					}
				}
				
				if (isDebugTrace)
				{
					Debug("GetIssuingDistributionPoint(X509Crl,bool)", "END");
				}
				return list;
			}
			catch (IOException e)
			{
				// Decoding failures become EbEncryptionException; CrlException thrown above is not
				// an IOException and passes through.
				throw new EbEncryptionException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint read error:" + e.Message, e);
			}
		}	// method

		/// <summary>
		/// 公開鍵証明書の種別を取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <returns>
		/// 公開鍵証明書の種別（空文字列（非認証局）、or
		/// "LINK"（認証局でブリッジ用証明書）or
		/// "TO_CA"（認証局で、かつ、証明書の発行者）or
		/// "BY_CA"（認証局で、ブリッジ用でない認証局の公開鍵証明書）を表す文字列
		/// </returns>
		/// <since>4.0</since>
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public string GetCertificateKind(X509Certificate2 argCert)
		{
			// The bridge map comes from EbBridgeDN.GetBridgeMap and is keyed by DN strings.
			return GetCertificateKind(argCert, EbBridgeDN.GetBridgeMap());
		}	// method

		/// <summary>
		/// 公開鍵証明書の種別を取得する。
		/// </summary>
		/// <param name="argCert">公開鍵証明書</param>
		/// <param name="argBridge">証明書のブリッジ用証明書情報</param>
		/// <returns>
		/// 公開鍵証明書の種別（空文字列（非認証局）、or
		/// "LINK"（認証局でブリッジ用証明書）or
		/// "TO_CA"（認証局で、かつ、証明書の発行者）or
		/// "BY_CA"（認証局で、ブリッジ用でない認証局の公開鍵証明書）を表す文字列
		/// </returns>
		/// <since>4.0</since>
		/// <seealso cref="EbBridgeDN.GetBridgeMap()"/>
		public string GetCertificateKind(X509Certificate2 argCert, Dictionary<string, string> argBridge)
		{
			X509Certificate2 newCrt = Convert(argCert);
			X509Certificate bcCrt = DotNetUtilities.FromX509Certificate(newCrt);

			IDictionary oids = X509Name.RFC2253Symbols;
			// Both DNs are in reversed RFC 2253 form, so the bridge map keys must use that same
			// form to match.
			string issuer = PrincipalUtilities.GetIssuerX509Principal(bcCrt).ToString(true, oids);
			string subject = PrincipalUtilities.GetSubjectX509Principal(bcCrt).ToString(true, oids);

			// Equal DN strings mark the certificate as self-issued.
			if (issuer.Equals(subject))	//当該公開鍵証明書が認証局の自己署名公開鍵証明書の場合
			{
				string authorityKeyIdentifier = GetAuthorityKeyIdentifier(newCrt.Extensions);
				string subjectKeyIdentifier = GetSubjectKeyIdentifier(newCrt.Extensions);

				// For example, a self-issued certificate with authority ID "AA" and subject ID
				// "BB" is LINK. With no authority ID, or "BB" for both, it gets no kind.
				if (authorityKeyIdentifier.Equals("") ||
					authorityKeyIdentifier.Equals(subjectKeyIdentifier))
				{
					//独自拡張情報の設定されていない自己署名公開鍵証明書
					return "";
				}

				//独自拡張情報の設定されている自己署名公開鍵証明書
				return Link;
			}
			else	//当該公開鍵証明書が認証局の公開鍵証明書の場合
			{
				// The subject is checked before the issuer. A certificate whose subject and issuer
				// are both in the bridge map is therefore BY_CA.
				if (argBridge.ContainsKey(subject))
				{
					// ブリッジ用認証局の公開鍵証明書を発行・発給する公開鍵証明書の場合
					return IssuedByThisCa;
				}
				if (argBridge.ContainsKey(issuer))
				{
					// ブリッジ用認証局に認証される公開鍵証明書の場合
					return IssuedToThisCa;
				}
				// A certificate that is not self-issued and has neither DN in the bridge map gets
				// no kind.
				return "";
			}
		}	// method

		/// <summary>
		/// 失効リストの種別を取得する。
		/// </summary>
		/// <param name="argCrl">失効リスト</param>
		/// <returns>
		/// 失効リストの種別（空文字列（非ARL失効リスト）
		/// または"ARL"（ARL失効リスト（認証局専用失効リスト））を表す文字列
		/// </returns>
		/// <since>4.0</since>
		public string GetCrlKind(X509Crl argCrl)
		{
			string crlKind = "";
			try
			{
				// Only a CRL whose issuing distribution point says it holds CA certificates only
				// becomes "ARL".
				if (IsOnlyContainsCACerts(argCrl))
				{
					// 当該失効リストがARL専用失効リストの場合
					crlKind = "ARL";
				}
			}
			catch (CrlException e)
			{
				// A missing issuing distribution point is logged together with the issuer DN and
				// treated as no kind. Other exceptions propagate.
				IDictionary oids = X509Name.RFC2253Symbols;
				string issuer = PrincipalUtilities.GetIssuerX509Principal(argCrl).ToString(true, oids);
				logger.Error("warning: " + issuer + " " + e.Message);
			}

			return crlKind;
		}	// method

		/// <summary>
		/// 指定したエントリの順方向のキーパターンを持ち、
		/// 引数の条件を満たす公開鍵証明書を探して取得する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>公開鍵証明書のリスト</returns>
		/// <since>4.0</since>
		public List<X509Certificate2> GetForwardCertificate(string argEntryDN,
								X509ExtensionCollection argExtension,
								string argKind)
		{
			List<X509Certificate2> certs = new List<X509Certificate2>();

			// キーパターンを取得する
			List<string> codes = GetForwardKeyIdentifiers(argEntryDN, argExtension, argKind);

			// 検索する
			X509Certificate2 cert = null;

			foreach (String code in codes)
			{
				// Each code already ends with its ".n" counter, so this key matches what
				// CreateProperties stored.
				string key = argEntryDN + code;
				cert = LoadCertificateWithKey(key);

				if (cert != null)
				{
					certs.Add(cert);

					// argExtensionがnullは自己署名公開鍵証明書を検索している場合
					// 拡張情報が指定されている場合は最初のヒットで終了する。
					if (argExtension != null)
						break;
				}
			}

			// With extensions supplied, the list holds at most one certificate. With null
			// extensions it holds every hit for the catch-all patterns.
			return certs;
		}

		/// <summary>
		/// 指定したエントリのを持ち、全てのキーパターンの公開鍵証明書を取得する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>公開鍵証明書のリスト</returns>
		/// <since>4.0</since>
		public List<X509Certificate2> GetForwardCertificateAll(string argEntryDN,
								X509ExtensionCollection argExtension,
								string argKind)
		{
			List<X509Certificate2> certs = new List<X509Certificate2>();

			// キーパターンを取得する
			List<string> codes = GetForwardKeyIdentifiers(argEntryDN, argExtension, argKind);

			// 検索する
			X509Certificate2 cert = null;

			// Every pattern and counter is tried, and every certificate found is kept, whatever
			// argExtension is.
			foreach (String code in codes)
			{
				string key = argEntryDN + code;
				cert = LoadCertificateWithKey(key);

				if (cert != null)
				{
					certs.Add(cert);
				}
			}

			return certs;
		}

		/// <summary>
		/// 指定したエントリの公開鍵証明書を探して公開鍵証明書リストを取得する。
		/// 相互認証されている公開鍵証明書の探索で使用する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argLinkKind">linkのキーパターン</param>
		/// <returns>公開鍵証明書のリスト</returns>
		/// <since>4.0</since>
		public List<X509Certificate2> GetForwardLinkCerts(string argEntryDN,
								X509ExtensionCollection argExtension,
								string argLinkKind)
		{
			List<X509Certificate2> certs = new List<X509Certificate2>();

			// ブリッジ公開鍵証明書
			List<X509Certificate2> forwardLinkCerts = GetForwardCertificateAll(argEntryDN,
							argExtension, Link);

			// If no LINK certificate exists, the result is an empty list.
			if (forwardLinkCerts == null || forwardLinkCerts.Count == 0)// no link
				return certs;

			// 証明書チェーンの署名公開鍵証明書
			List<X509Certificate2> forwardParentCerts = GetForwardCertificate(argEntryDN,
							argExtension, "");

			// A LINK certificate without a resolvable ordinary parent throws
			// FileNotFoundException, which names the entry DN and the authority key ID searched
			// for.
			if (forwardParentCerts == null || forwardParentCerts.Count == 0)// no parent
				throw new FileNotFoundException("CA Certificate not found : entryDN="
								+ argEntryDN + ", keyID="
								+ GetAuthorityKeyIdentifier(argExtension));

			// Only the first parent found is compared against the link certificates.
			X509Certificate2 parentCert = forwardParentCerts[0];

			// ブリッジ公開鍵証明書のリストから　ブリッジ公開鍵証明書　を探して取得する。
			// FOR LinkOldWithNew LinkNewWithOld
			foreach (X509Certificate2 linkCert in forwardLinkCerts)
			{
				// Each link certificate's own issuer is found through its extensions, without a
				// kind suffix.
				List<X509Certificate2> linkParentCerts = GetForwardCertificate(argEntryDN,
								linkCert.Extensions, "");

				if (linkParentCerts == null || linkParentCerts.Count == 0) //link not found parent
					continue;

				X509Certificate2 linkParentCert = linkParentCerts[0];

				string comparedLink = null;
				// An earlier parent start date than the link's parent gives OLD_WITH_NEW, and a
				// later one gives NEW_WITH_OLD. When the dates are equal, the first four
				// serial-number bytes are read as an Int32 and compared instead.
				if (parentCert.NotBefore < linkParentCert.NotBefore)
					comparedLink = LinkOldWithNew;
				else if (parentCert.NotBefore > linkParentCert.NotBefore)
					comparedLink = LinkNewWithOld;
				else if (BitConverter.ToInt32(parentCert.GetSerialNumber(), 0) <
							BitConverter.ToInt32(linkParentCert.GetSerialNumber(), 0))
					comparedLink = LinkOldWithNew;
				else
					comparedLink = LinkNewWithOld;

				// ブリッジ公開鍵証明書の種別が指定されたものと一致するか確認する
				if (comparedLink.Equals(argLinkKind))
				{
					// 公開鍵証明書のリストに追加する
					certs.Add(linkCert);

					// ブリッジ公開鍵証明書の発行・発給者のブリッジ公開鍵証明書を探す
					certs.AddRange(GetForwardLinkCerts(
									argEntryDN, linkCert.Extensions, argLinkKind));

					// At each level only the first link certificate of the requested kind is kept.
					// The recursive call appends whatever chain is found by repeating the search
					// from that link's extensions.
					break;
				}
			}
			return certs;
		}

		/// <summary>
		/// 指定したエントリの順方向のキーパターンを持ち、
		/// 引数の条件を満たす失効リストを探して取得する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>失効リストのリスト</returns>
		/// <since>4.0</since>
		public List<X509Crl> GetForwardCRL(string argEntryDN,
									X509ExtensionCollection argExtension,
									string argKind)
		{
			List<X509Crl> crls = new List<X509Crl>();

			// キーパターンを取得する
			List<string> codes = GetForwardKeyIdentifiers(argEntryDN, argExtension, argKind);

			// 検索する
			X509Crl crl = null;

			foreach (String code in codes)
			{
				string key = argEntryDN + code;
				// LoadCrlWithKey encodes the key and reads the map, so this method also needs
				// memory mode.
				crl = LoadCrlWithKey(key);

				if (crl != null)
				{
					crls.Add(crl);
					
					// 拡張情報が指定されている場合は最初のヒットで終了する。
					if (argExtension != null)
						break;
				}
			}
			// With extensions supplied, at most one CRL is returned. With null extensions, every
			// catch-all hit is returned.
			return crls;
		}

		/// <summary>
		/// 指定したエントリの現在のキーパターンを持ち、
		/// 引数の条件を満たす失効リストを探して取得する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>失効リストのリスト</returns>
		/// <since>4.0</since>
		public List<X509Crl> GetCurrentCRL(string argEntryDN,
									X509ExtensionCollection argExtension,
									string argKind)
		{
			List<X509Crl> crls = new List<X509Crl>();

			// キーパターンを取得する
			List<string> codes = GetCurrentKeyIdentifiers(argEntryDN, argExtension, argKind);

			// 検索する
			X509Crl crl = null;

			foreach (String code in codes)
			{
				string key = argEntryDN + code;
				crl = LoadCrlWithKey(key);

				if (crl != null)
				{
					crls.Add(crl);

					// 拡張情報が指定されている場合は最初のヒットで終了する。
					if (argExtension != null)
						break;
				}
			}
			return crls;
		}

		/// <summary>
		/// 指定したエントリの逆方向のキーパターンを持ち、
		/// 引数の条件を満たす公開鍵証明書を探して取得する。
		/// </summary>
		/// <param name="argEntryDN">指定したエントリ</param>
		/// <param name="argExtension">拡張情報</param>
		/// <param name="argKind">キーパターンの種別</param>
		/// <returns>公開鍵証明書のリスト</returns>
		/// <since>4.0</since>
		public List<X509Certificate2> GetReverseCertificate(string argEntryDN,
									X509ExtensionCollection argExtension,
									string argKind)
		{
			List<X509Certificate2> certs = new List<X509Certificate2>();

			// キーパターンを取得する
			List<string> codes = GetReverseKeyIdentifiers(argEntryDN, argExtension, argKind);

			// 検索する
			X509Certificate2 cert = null;
			foreach (String code in codes)
			{
				string key = argEntryDN + code;

				cert = LoadCertificateWithKey(key);
				if (cert != null)
				{
					certs.Add(cert);

					// 拡張情報が指定されている場合は最初のヒットで終了する。
					if (argExtension != null)
						break;
				}
			}
			// As with the forward search, a non-null argExtension limits the result to the first
			// certificate found.
			return certs;
		}


		/// <summary>
		/// 指定したキーパターンで　公開鍵証明書　を取得する。
		/// </summary>
		/// <param name="argKey">指定したキーパターン。</param>
		/// <returns>公開鍵証明書</returns>
		/// <since>3.5</since>
		internal X509Certificate2 LoadCertificateWithKey(string argKey)
		{
			X509Certificate2 cert = null;
			// GetUri(string) only encodes the key, so uri is non-null here unless encoding throws.
			// The check mainly guards LoadCert's input.
			var uri = GetUri(argKey);

			if (uri != null)
			{
				cert = LoadCert(uri);
			}

			return cert;
		}	// method

		/// <summary>
		/// 指定したキーパターンで　失効リスト情報を取得する。
		/// </summary>
		/// <param name="argKey">指定したキーパターン。</param>
		/// <returns>失効リスト情報情報</returns>
		/// <since>3.5</since>
		internal X509Crl LoadCrlWithKey(string argKey)
		{
			X509Crl crl = null;
			// The key is encoded in the same way and read from the in-memory map as a CRL.
			var uri = GetUri(argKey);

			if (uri != null)
			{
				crl = LoadCRL(uri);
			}
			return crl;
		}	// method

		/// <summary>
		/// デバッグ情報を記録する。
		/// </summary>
		/// <param name="argMethod">メソッド名</param>
		/// <param name="argMessage">メッセージ</param>
		internal void Debug(string argMethod, string argMessage)
		{
			// All output depends on isDebugOn, even when the caller has already checked a finer
			// flag such as isDebugTrace.
			if (!isDebugOn) return;
			
			DateTime dt = DateTime.Now;
			// Each line carries a millisecond timestamp, the class name, the method, the base name
			// and the message, separated by spaces.
			string message = dt.ToString("yyyy/MM/dd' 'HH:mm:ss.fff") + " " +
									className + " " + argMethod + " " + baseName + " " + argMessage;

			logger.Debug(message);
		}	// method
		
		/// <summary>
		/// DUMP文字列の情報を文にして返却する。
		/// </summary>
		/// <since>4.0</since>
		/// <returns>DUMP文字列情報</returns>
		public override string ToString()
		{
			string newLine = System.Environment.NewLine;

			StringBuilder sb = new StringBuilder();
			sb.Append(newLine).Append(" DUMP ").Append(className);
			sb.Append(" ").Append(GetBaseName()).Append(" memory").Append(newLine);

			// Only the keys are listed, not the stored objects. mapEnvironment is read directly,
			// so this needs an instance built in memory mode.
			foreach (string key in mapEnvironment.Keys)
			{
				sb.Append("  ").Append(key).Append(newLine);
			}

			return sb.ToString();
		}
	}	// class
}

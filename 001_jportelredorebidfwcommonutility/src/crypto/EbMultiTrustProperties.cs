/*
 * Maps certificates and CRLs to the files or URLs that hold their CA certificate chains or CRLs,
 * then loads and parses them. Each instance is bound to one base name ("certs", "crls" or "tool");
 * loading reads the debug flags from EbEncryptionEnvironment and, except for "tool", opens a
 * resource bundle with a UrlPoint prefix entry and entries keyed by URL-encoded canonical DNs.
 * GetUri turns a certificate into a DN key (the issuer DN for certificate lookups, a CRL
 * distribution point for "crls"), and ParseUrlPoint joins the prefix with the bundle value for
 * that key. LoadCertChain and LoadCRL take that location, read its bytes with Load and parse them.
 * The remaining helpers classify certificates and CRLs and build maps keyed by encoded DNs.
 */
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto.x509extentions;
using jp.or.telredor.ebidfw.common.utility.environment;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Web;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using X509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    //-----------------------------------------------------------------------
    /// <summary>
    /// 多重証明書用のプロパティファイル
    /// </summary>
    public class EbMultiTrustProperties
    {
        // ロガー
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Used in three places: as the environment name passed to
        /// EbEncryptionEnvironment.GetInstance, as the class label in every Debug message, and as
        /// the prefix of the UrlPoint bundle key, which becomes "EbMultiTrustProperties.UrlPoint".
        /// </summary>
        private static readonly string className = "EbMultiTrustProperties";

        /// <summary>
        /// Fetched in LoadProperties. It supplies the debug flags and, in GetCertsHomePath, the
        /// setting that names the certificate home directory.
        /// </summary>
        internal EbEncryptionEnvironment env;
        /// <summary>
        /// Resource bundle for the base name, read by Get and ParseUrlPoint. It stays null for the
        /// "tool" base name, so those lookups need an instance created with another base name.
        /// </summary>
        internal EnvironmentDataAccess properties = null;

        /// <summary>
        /// Snapshots taken once in LoadProperties. isDebugOn gates every message in Debug; the
        /// other three only decide which call sites try to log, so trace, print or detail output
        /// appears only when isDebugOn is also true.
        /// </summary>
        internal bool isDebugOn;
        internal bool isDebugTrace;
        internal bool isDebugPrint;
        internal bool isDebugDetail;

        /// <summary>
        /// Only the exact value "crls" changes behaviour, in GetUri; the base name is also written
        /// into every debug message.
        /// </summary>
        private string baseName;

        /// <summary>
        /// Bundle key whose value is the location prefix, such as a directory URL. GetUri passes it
        /// to ParseUrlPoint, which puts a "/" between the prefix and the bundle value for the DN.
        /// </summary>
        public static readonly string EnvironmentKeyNameUrlPoint = className + ".UrlPoint";
        /// <summary>
        /// Environment key read by GetCertsHomePath. Its value is either a directory path or the
        /// literal "USERPROFILE", which means "read that environment variable".
        /// </summary>
        public static readonly string EnvironmentKeyNameCacertsHomePath = "CaCertsHomePath";
        public static readonly string EnvironmentKeyNameDebug = "Debug";

        /// <summary>
        /// Base names accepted by LoadProperties. Only Crls and Tool are compared in this class;
        /// any base name other than "crls", including "certs", takes the certificate branch of
        /// GetUri.
        /// </summary>
        public static readonly string Certs = "certs";
        public static readonly string Crls = "crls";
        public static readonly string Tool = "tool";

        /// <summary>
        /// Default name of the environment variable that gives the home directory. GetCertsHomePath
        /// also treats a configured value equal to this string as that variable's name rather than
        /// as a path.
        /// </summary>
        public static readonly string UserHome = "USERPROFILE";
        /// <summary>
        /// Return values of GetCertificateKind. LINK is a self-issued certificate whose authority
        /// key differs from its subject key; TO_CA and BY_CA mean the issuer or the subject is in
        /// the bridge table.
        /// </summary>
        public static readonly string Link = "LINK";
        public static readonly string IssuedToThisCa = "TO_CA";
        public static readonly string IssuedByThisCa = "BY_CA";

        internal Dictionary<string, object> mapEnvironment = null;

        //-----------------------------------------------------------------------
        internal EbMultiTrustProperties(string argBaseName)
        {
            // The bundle is opened at construction, so a missing bundle surfaces here as
            // FileNotFoundException.
            LoadProperties(argBaseName);
        }

        //-----------------------------------------------------------------------
        public static EbMultiTrustProperties GetInstance(string argBaseName)
        {
            // Each call builds a new instance, re-reading the environment and reopening the
            // bundle; nothing is cached between calls.
            return new EbMultiTrustProperties(argBaseName);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// プロパティを読み込む
        /// </summary>
        ///	<param name="argBaseName">argBaseName</param>
        internal void LoadProperties(string argBaseName)
        {
            // The environment is requested under this class's name rather than the base name, so
            // every base name shares the same debug flags and home-path setting.
            env = EbEncryptionEnvironment.GetInstance(className);
            isDebugOn = env.IsDebugOn();
            isDebugTrace = env.IsDebugTrace();
            isDebugPrint = env.IsDebugPrint();
            isDebugDetail = env.IsDebugDetail();

            baseName = argBaseName;

            // Ordinal, case-sensitive comparison: only "tool" skips the bundle, while "Tool" would
            // try to open a bundle of that name.
            if (argBaseName.Equals(Tool))
            {
                return;
            }
            try
            {
                // A failure to find or read the bundle arrives as EnvironmentException and is
                // rethrown as FileNotFoundException carrying only the message; the original
                // exception is not attached as the inner exception.
                properties = new ResourceBundleDataAccess(argBaseName);
            }
            catch (jp.or.telredor.ebidfw.common.exception.EnvironmentException ex)
            {
                throw new System.IO.FileNotFoundException(ex.GetMessage());
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// リソースバンドルから指定されたDNのvalueを取得する。
        /// </summary>
        /// <param name="argEntryDN">プロパティキー</param>
        /// <returns>プロパティの値</returns>
        /// <exception cref="FileNotFoundException">キーが見つからないとき</exception>
        public Object Get(String argEntryDN)
        {
            // The DN is canonicalized and URL-encoded first, so callers pass a plain DN and the
            // lookup uses the same key format as the bundle. The default is null, so a missing
            // entry yields null.
            return this.Get(EncodeDN(argEntryDN), null);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// リソースバンドルから指定されたDNのvalueを取得し、getUrlPointで返ってきた文字列と連結させた文字列を返す。
        /// </summary>
        ///	<param name="argKey">プロパティキー</param>
        /// <param name="argDefaultValue">デフォルト値</param>
        /// <returns>プロパティの値</returns>
        public Object Get(String argKey, String argDefaultValue)
        {

            String val = null;

            // Raw lookup with the caller's key as given; unlike the one-argument overload, no DN
            // encoding is applied here.
            val = properties.GetEnvironment(argKey, argDefaultValue);

            if (isDebugDetail)
            {
                Debug("Get(string,string)", "key=" + argKey + " value=" + val);
            }
            // Blank values collapse to null, so callers only need a null test; "   " returns null,
            // while a non-blank value is returned untrimmed.
            if (val == null || val.Trim().Length == 0)
            {
                return null;
            }
            return val;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 発行者のDNをもとに証明書もしくはCRLのURLを返す
        /// </summary>
        ///	<param name="argEntryDN">発行者のDN</param>
        /// <returns> 証明書もしくはCRLのURL</returns>
        public String GetUri(String argEntryDN)
        {
            // Reads the prefix under the UrlPoint key. ParseUrlPoint returns null when either the
            // prefix or the DN entry is missing or blank, and LoadCertChain and LoadCRL turn that
            // null into FileNotFoundException.
            String val = (String)Get(EnvironmentKeyNameUrlPoint, null);
            return ParseUrlPoint(val, argEntryDN);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書をもとに証明書もしくはCRLのURLを返す
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        /// <returns> 証明書もしくはCRLのURL</returns>
        public String GetUri(X509Certificate2 argCert)
        {
            if (isDebugTrace)
            {
                Debug("GetUri(X509Certificate2)", "START");
            }
            // The EbX509Certificate wrapper is used for the IsMojCertificate check and the
            // distribution point lookup. The certificate branch still converts the caller's
            // original object to BouncyCastle.
            X509Certificate2 thisCert = Convert(argCert);
            String key = null;
            // Exact, case-sensitive match: only an instance created with "crls" uses the CRL
            // distribution point as the key; every other base name keys on the issuer DN.
            if (this.GetBaseName().Equals(Crls))
            {
                // CRLの場合

                // モジ鍵CA、モジ鍵サブCA間の相互認証を排除する
                try
                {
                    // A certificate accepted by IsMojCertificate has no CRL location, so null is
                    // returned before any lookup, and LoadCRL(X509Certificate2) then throws
                    // FileNotFoundException for it.
                    if (EbCertificateProfile.IsMojCertificate(thisCert))
                    {
                        if (isDebugTrace)
                        {
                            Debug("GetUri(X509Certificate2)", "SKIPS Moj cert");
                        }
                        return null;
                    }
                }
                catch (CertificateEncodingException ex)
                {
                    // Encoding failures from the check are rethrown as EbEncryptionException with
                    // the cause attached.
                    throw new EbEncryptionException("GetUri(X509Certificate2) Moj check failed:" + ex.Message, ex);
                }

                // This is either the first CRL distribution point name (an LDAP URI reduced to its
                // DN) or, when none is usable, the issuer DN.
                key = GetCrlUriKey(thisCert);
            }
            else
            {
                // 証明書の場合

                X509Certificate cert2 = DotNetUtilities.FromX509Certificate(thisCert);
                // ToString(true, RFC2253Symbols) renders the DN in reversed RDN order with RFC
                // 2253 attribute names, for example "CN=Sub CA,O=Org,C=JP". Other methods build
                // DNs the same way, so keys compare consistently.
                IDictionary symbols = X509Name.RFC2253Symbols;
                key = PrincipalUtilities.GetIssuerX509Principal(cert2).ToString(true, (IDictionary)symbols);
            }
            // The key is still a plain DN; ParseUrlPoint encodes it before the bundle lookup, so
            // it must not be encoded here.
            String uri = GetUri(key);
            if (isDebugTrace)
            {
                Debug("GetUri(X509Certificate2)", "END uri=" + uri);
            }
            return uri;
        }


        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書のCRLDistributionPointsから証明書キーリストを取得する
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        /// <returns>証明書キー</returns>
        internal String GetCrlUriKey(X509Certificate2 argCert)
        {
            if (isDebugTrace)
            {
                Debug("GetCertUriKeyList(X509Certificate2)", "START");
            }
            // Starts as "" so the error message below has a value even when the failure happens
            // before the first assignment.
            String val = "";

            try
            {
                // With argIsUsedIssuerDN set to true, GetCRLDistributionPoints either returns at
                // least one entry or throws, so index 0 always exists. Only the first entry is
                // used, even when the certificate lists several.
                val = GetCRLDistributionPoints(argCert, true)[0];

                if (EbLdapURI.IsLdapURI(val))
                {
                    EbLdapURI uri = new EbLdapURI(val);
                    uri.Parse();
                    val = uri.GetDN();
                }
            }
            catch (Exception ex)
            {
                // Any failure, from parsing the extension or the LDAP URI, is wrapped with the
                // value reached so far.
                throw new EbEncryptionException("GetCertUriKeyList(X509Certificate2) uri format error:" + val + ":" + ex.Message, ex);
            }

            return val;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// ベースネームを返す
        /// </summary>
        /// <returns>ベースネーム</returns>
        public String GetBaseName()
        {
            return baseName;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 接頭辞が付加されたパスにファイル名を追加した文字列を返す。
        /// </summary>
        /// <param name="argUrlPoint">接頭辞</param>
        /// <param name="argDN">DN</param>
        /// <returns>接頭辞が付いたパス、ファイル名を連結させた値</returns>
        internal String ParseUrlPoint(String argUrlPoint, String argDN)
        {
            // Without a prefix, no bundle lookup is made.
            if (argUrlPoint == null || argUrlPoint.Trim().Length == 0)
            {
                return null;
            }
            String nval = null;
            // The bundle is keyed by encoded DNs, so the DN must go through the same EncodeDN that
            // produces those keys; a raw DN would never match.
            String key = EncodeDN(argDN);

            // nval is null at this point, so null is the default passed for a missing key.
            nval = properties.GetEnvironment(key, nval);

            if (isDebugPrint)
            {
                Debug("ParseUrlPoint(string,string)", "key=" + key + " value=" + nval);
            }
            if (nval == null || nval.Trim().Length == 0)
            {
                return null;
            }
            if (!argUrlPoint.EndsWith("/"))
            {
                argUrlPoint += "/";
            }
            return argUrlPoint + nval;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書から証明書チェーンを返す
        /// <para>
        /// baseName は、"crls", "certs", "tool" のいずれかをする。デフォルトは"tool"<br>
        /// baseNameディレクトリに対する相対パスを設定する。<br>
        /// 相対パスのディレクトリは、baseName/Certs/相対パスとなる<br>
        /// 相対パスは設定してあるホーム直下のベースネーム配下から逆順に探される。つまり、デフォルト値の"tool"から探される<br>
        /// 相対パスは&quot;XYZ,OU=abc,O=ABC,C=JP&quot;のようなDNでも可、<br>
        /// &quot;/abc/XYZ.cer&quot;などのファイル名でもOK。<br>
        /// DNに改行などを入れて、行区切りにしても良い。その場合、後方の行から探され、ヒットした時点で終了する。<br>
        /// なので、後方になるほど汎用的なパス指定にすると良い。<br>
        /// DN - &gt; ファイル名指定の相対パス - &gt; ディレクトリ指定の相対パス<br>
        /// uri不許可文字を含んでいればURLエンコードされる。<br>
        /// 存在しない相対パスを指定しても、何もヒットしない場合FileNotFoundExceptionがThrowされる。
        /// </para>
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        /// <returns>証明書チェーン</returns>
        public EbCertChain LoadCertChain(X509Certificate2 argCert)
        {

            // Uses the default home settings: the CaCertsHomePath environment key, falling back to
            // the USERPROFILE variable. A certificate with no configured location fails with
            // FileNotFoundException naming its issuer DN.
            string uri = GetUri(argCert);
            if (uri == null)
            {
                X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
                IDictionary symbols = X509Name.RFC2253Symbols;

                String issuerDN = PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, (IDictionary)symbols);

                // The issuer DN is recomputed here only for the message; the key that was actually
                // looked up may have come from the CRL distribution point when the base name is
                // "crls".
                throw new FileNotFoundException("ca cert not found issuerDN=" + issuerDN);
            }
            return LoadCertChain(uri, EnvironmentKeyNameCacertsHomePath, UserHome);

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書から証明書チェーンを返す
        /// <para>
        /// baseName は、"crls", "certs", "tool" のいずれかをする。デフォルトは"tool"<br>
        /// baseNameディレクトリに対する相対パスを設定する。<br>
        /// 相対パスのディレクトリは、baseName/Certs/相対パスとなる<br>
        /// 相対パスは設定してあるホーム直下のベースネーム配下から逆順に探される。つまり、デフォルト値の"tool"から探される<br>
        /// 相対パスは&quot;XYZ,OU=abc,O=ABC,C=JP&quot;のようなDNでも可、<br>
        /// &quot;/abc/XYZ.cer&quot;などのファイル名でもOK。<br>
        /// DNに改行などを入れて、行区切りにしても良い。その場合、後方の行から探され、ヒットした時点で終了する。<br>
        /// なので、後方になるほど汎用的なパス指定にすると良い。<br>
        /// DN - &gt; ファイル名指定の相対パス - &gt; ディレクトリ指定の相対パス<br>
        /// uri不許可文字を含んでいればURLエンコードされる。<br>
        /// 存在しない相対パスを指定しても、何もヒットしない場合FileNotFoundExceptionがThrowされる。
        /// </para>
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        ///	<param name="argKey">検索環境変数</param>
        ///	<param name="argDefaultHome">ホームディレクトリの環境変数名</param>
        /// <returns>証明書チェーン</returns>
        public EbCertChain LoadCertChain(X509Certificate2 argCert, String argKey, String argDefaultHome)
        {

            // Same as the two-argument overload, except the caller chooses the environment key and
            // the fallback environment variable used to root a relative location.
            string uri = GetUri(argCert);
            if (uri == null)
            {
                X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
                IDictionary symbols = X509Name.RFC2253Symbols;

                String issuerDN = PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, (IDictionary)symbols);

                throw new FileNotFoundException("ca cert not found issuerDN=" + issuerDN);
            }
            return LoadCertChain(uri, argKey, argDefaultHome);

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 証明書URIから証明書チェーンを返す
        /// <para>
        /// baseName は、"crls", "certs", "tool" のいずれかをする。デフォルトは"tool"<br>
        /// baseNameディレクトリに対する相対パスを設定する。<br>
        /// 相対パスのディレクトリは、baseName/Certs/相対パスとなる<br>
        /// 相対パスは設定してあるホーム直下のベースネーム配下から逆順に探される。つまり、デフォルト値の"tool"から探される<br>
        /// 相対パスは&quot;XYZ,OU=abc,O=ABC,C=JP&quot;のようなDNでも可、<br>
        /// &quot;/abc/XYZ.cer&quot;などのファイル名でもOK。<br>
        /// DNに改行などを入れて、行区切りにしても良い。その場合、後方の行から探され、ヒットした時点で終了する。<br>
        /// なので、後方になるほど汎用的なパス指定にすると良い。<br>
        /// DN - &gt; ファイル名指定の相対パス - &gt; ディレクトリ指定の相対パス<br>
        /// uri不許可文字を含んでいればURLエンコードされる。<br>
        /// 存在しない相対パスを指定しても、何もヒットしない場合FileNotFoundExceptionがThrowされる。
        /// </para>
        /// </summary>
        ///	<param name="argUri">証明書URI</param>
        /// <returns>証明書チェーン</returns>
        public EbCertChain LoadCertChain(String argUri)
        {
            // Routes to the three-argument overload with the CaCertsHomePath key and the
            // USERPROFILE variable.
            return LoadCertChain(argUri, EnvironmentKeyNameCacertsHomePath, UserHome);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 証明書URIから証明書チェーンを返す
        /// <para>
        /// baseName は、"crls", "certs", "tool" のいずれかをする。デフォルトは"tool"<br>
        /// baseNameディレクトリに対する相対パスを設定する。<br>
        /// 相対パスのディレクトリは、baseName/Certs/相対パスとなる<br>
        /// 相対パスは設定してあるホーム直下のベースネーム配下から逆順に探される。つまり、デフォルト値の"tool"から探される<br>
        /// 相対パスは&quot;XYZ,OU=abc,O=ABC,C=JP&quot;のようなDNでも可、<br>
        /// &quot;/abc/XYZ.cer&quot;などのファイル名でもOK。<br>
        /// DNに改行などを入れて、行区切りにしても良い。その場合、後方の行から探され、ヒットした時点で終了する。<br>
        /// なので、後方になるほど汎用的なパス指定にすると良い。<br>
        /// DN - &gt; ファイル名指定の相対パス - &gt; ディレクトリ指定の相対パス<br>
        /// uri不許可文字を含んでいればURLエンコードされる。<br>
        /// 存在しない相対パスを指定しても、何もヒットしない場合FileNotFoundExceptionがThrowされる。
        /// </para>
        /// </summary>
        ///	<param name="argUri">証明書URI</param>
        ///	<param name="argKey">検索環境変数</param>
        ///	<param name="argDefaultHome">ホームディレクトリの環境変数名</param>
        /// <returns>証明書チェーン</returns>
        public EbCertChain LoadCertChain(String argUri, String argKey, String argDefaultHome)
        {

            // c#.netは相対パスをURIに指定してもエラーとならないので、あらかじめ絶対パスを作成してしまう。
            string uri = argUri;
            // The Uri constructor is only a test: an absolute value (file, http, ldap) parses and
            // is used unchanged, while a relative value throws UriFormatException and is rooted
            // under the home path. The parsed object is discarded.
            try
            {
                Uri myUri = new Uri(uri);
            }
            catch (UriFormatException)
            {
                String certsHomePath = GetCertsHomePath(argKey, argDefaultHome);
                string path = certsHomePath + System.IO.Path.DirectorySeparatorChar + uri;
                uri = "file:///" + path;
            }
            // Every form of the location, rooted or not, is read by the same Load and parsed by
            // EbCertChain.CreateInstance.
            return LoadCertificates(uri);

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 証明書・CRL共通ホーム配下にあるベースネーム配下のホームパスを返す
        /// </summary>
        ///	<param name="argKey">検索環境変数</param>
        ///	<param name="argDefaultHome">ホームディレクトリの環境変数名</param>
        /// <returns>証明書・CRLホームパス</returns>
        public String GetCertsHomePath(String argKey, String argDefaultHome)
        {

            String home = "";
            // Precedence: a non-blank setting under argKey wins. The literal value "USERPROFILE"
            // is resolved as an environment variable, any other value is used as a path, and a
            // blank or absent setting falls back to the variable named by argDefaultHome. The
            // result is null when the chosen variable is unset.
            String wk = env.GetEnvironment(argKey, "");
            if (wk != null && wk.Trim().Length > 0)
            {
                home = wk;
                // Case-sensitive: only the exact string "USERPROFILE" is treated as a variable
                // name.
                if (home.Equals(UserHome))
                {
                    home = System.Environment.GetEnvironmentVariable(home);
                }
            }
            else
            {
                home = System.Environment.GetEnvironmentVariable(argDefaultHome);
            }
            return home;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書の種別によってBouncyCastleのX500Principal的なDNを作成し、除去して参照する
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        ///	<returns>BouncyCastleのX500Principal的なDN</returns>
        public String GetEntryDNwithKind(X509Certificate2 argCert)
        {
            X509Certificate2 thisCert = Convert(argCert);
            X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
            IDictionary symbols = X509Name.RFC2253Symbols;

            // Keys on the subject DN by default. A BY_CA certificate, whose subject is in the
            // bridge table, is keyed on its issuer instead; the result is encoded to match the
            // bundle key format.
            String result = PrincipalUtilities.GetSubjectX509Principal(cert).ToString(true, symbols);
            if (this.GetCertificateKind(thisCert).Equals(IssuedByThisCa))
            {
                result = PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, symbols);
            }
            return EncodeDN(result);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLをもとにBouncyCastleのX500Principal的なDNを作成し、除去して参照する
        /// </summary>
        ///	<param name="argCrl">X509CRL</param>
        ///	<returns>BouncyCastleのX500Principal的なDN</returns>
        public String GetEntryDNwithKind(X509Crl argCrl)
        {
            if (isDebugTrace)
            {
                Debug("GetEntryDNwithKind(X509Crl)", "START");
            }
            // The CRL is wrapped in EbX509CRL before its issuing distribution point is read.
            X509Crl thisCrl = Convert(argCrl);
            try
            {
                // moj対応
                string result = GetIssuingDistributionPoint(thisCrl, true)[0];
                if (isDebugPrint)
                {
                    Debug("GetEntryDNwithKind(X509Crl)", "original issuingPoint="+result);
                }

                // As for certificates, an LDAP URI is reduced to its DN so that CRL keys and
                // certificate keys share one DN form before encoding.
                if (EbLdapURI.IsLdapURI(result))
                {
                    EbLdapURI uri = new EbLdapURI(result);
                    uri.Parse();
                    result = uri.GetDN();
                }

                result = EncodeDN(result);
                if (isDebugPrint)
                {
                    Debug("GetEntryDNwithKind(X509Crl)", "encoded issuingPoint=" + result);
                }
                if (isDebugTrace)
                {
                    Debug("GetEntryDNwithKind(X509Crl)", "END");
                }
                return result;
            }
            catch (UriFormatException ex)
            {
                logger.Error(ex);
                throw new EbEncryptionException(ex.Message, ex);
            }
            catch (CrlException ex)
            {
                logger.Error(ex);
                throw new EbEncryptionException(ex.Message, ex);
            }

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書の鍵識別子を求める
        /// </summary>
        ///	<param name="argExtension">X509証明書の拡張子コレクション</param>
        ///	<returns>鍵識別子</returns>
        public String GetAuthorityKeyIdentifier(X509ExtensionCollection argExtension)
        {
            // Returns "" when the extension is absent or carries no key identifier.
            // GetCertificateKind relies on that empty value to treat a self-issued certificate
            // with no authority key as a plain self-signed one.
            String id = "";
            EbAuthorityKeyIdentifier val = null;
            try
            {
                // The extension parser's IOException is rethrown as EbEncryptionException.
                val = EbCertificateProfile.GetAuthorityKeyIdentifier(argExtension);
            }
            catch (System.IO.IOException ex)
            {
                throw new EbEncryptionException("IOException", ex);
            }
            if (val != null)
            {
                byte[] keybyte = val.GetKeyIdentifier();
                if (keybyte != null)
                {
                    try
                    {
                        id = Encoder.HexEncode(keybyte);
                    }
                    catch (EncoderException ex)
                    {
                        throw new EbEncryptionException("EncoderException", ex);
                    }
                }
            }
            // Upper-casing makes the hex form the same whatever case HexEncode produces, so a
            // direct Equals against GetSubjectKeyIdentifier's result compares the bytes; for
            // example, bytes AB 01 become "AB01".
            return id.ToUpper();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書の鍵識別子を求める
        /// </summary>
        ///	<param name="argExtension">X509証明書の拡張子コレクション</param>
        ///	<returns>鍵識別子</returns>
        public String GetSubjectKeyIdentifier(X509ExtensionCollection argExtension)
        {
            // Mirror of GetAuthorityKeyIdentifier for the subject key identifier; it also returns
            // "" when the extension or its key bytes are missing.
            String id = "";
            EbSubjectKeyIdentifier val = null;
            try
            {
                val = EbCertificateProfile.GetSubjectKeyIdentifier(argExtension);
            }
            catch (System.IO.IOException ex)
            {
                throw new EbEncryptionException("IOException", ex);
            }
            if (val != null)
            {
                byte[] keybyte = val.GetKeyIdentifier();
                if (keybyte != null)
                {
                    try
                    {
                        id = Encoder.HexEncode(keybyte);
                    }
                    catch (EncoderException ex)
                    {
                        throw new EbEncryptionException("EncoderException", ex);
                    }
                }
            }
            // Upper-cased for the same reason as the authority key, so the two identifiers compare
            // correctly in GetCertificateKind.
            return id.ToUpper();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// DNをEncodeする
        /// </summary>
        /// <param name="argDN">DN(X.500 Distinguished Name</param>
        /// <returns>URLエンコードされたDN</returns>
        public static string EncodeDN(string argDN)
        {
            // Canonicalizes the DN with EbDNUtils, URL-encodes it as UTF-8, then upper-cases the
            // whole string, including the hex escapes HttpUtility writes in lower case. If
            // CanonicalDN returned "CN=Test CA,C=JP", the key would be "CN%3DTEST+CA%2CC%3DJP".
            // Bundle entries must be written in exactly this form.
            return HttpUtility.UrlEncode(EbDNUtils.GetInstance().CanonicalDN(argDN), Encoding.GetEncoding("UTF-8")).ToUpper();
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// エンコードされたDNをデコードする
        /// </summary>
        /// <param name="argEncodedDN">URLエンコードされたDN</param>
        /// <returns>DN(X.500 Distinguished Name</returns>
        public static string DecodeDN(string argEncodedDN)
        {
            // Decodes percent escapes and "+" as UTF-8, but does not restore the letter case
            // removed by EncodeDN or undo canonicalization, so the result equals the encoded DN
            // only up to case.
            return HttpUtility.UrlDecode(argEncodedDN, Encoding.GetEncoding("UTF-8"));
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書(.net標準)をX509証明書(Bouncycastle)にConvertする
        /// </summary>
        ///	<param name="argCert">X509証明書(.net)</param>
        ///	<returns>X509証明書(Bouncycastle)</returns>
        public static X509Certificate2 Convert(X509Certificate2 argCert)
        {
            // Compares only the simple type name. An object whose runtime type is named
            // EbX509Certificate is returned as is; any other object, including a subclass with a
            // different name, is wrapped in a new EbX509Certificate.
            if (argCert.GetType().Name != typeof(EbX509Certificate).Name)
            {
                return new EbX509Certificate(argCert);
            }
            return argCert;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRL(.net標準)をX509CRL(Bouncycastle)にConvertする
        /// </summary>
        ///	<param name="argCrl">X509CRL(.net)</param>
        ///	<returns>X509CRL(Bouncycastle)</returns>
        public static X509Crl Convert(X509Crl argCrl)
        {
            // Same name-based test for CRLs: anything whose runtime type is not named EbX509CRL is
            // wrapped in a new EbX509CRL.
            if (argCrl.GetType().Name != typeof(EbX509CRL).Name)
            {
                return new EbX509CRL(argCrl);
            }
            return argCrl;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// 証明書URIから証明書チェーンを作成する
        /// </summary>
        ///	<param name="argUri">証明書URI</param>
        ///	<returns>証明書チェーン</returns>
        public EbCertChain LoadCertificates(String argUri)
        {
            if (isDebugPrint)
            {
                Debug("LoadCertificates(string)", "uri=" + argUri);
            }
            byte[] certbyte = null;
            try
            {
                // Load signals an unreachable location with FileNotFoundException, which is
                // rethrown unchanged. It must be caught before IOException, its base type, or it
                // would be wrapped; other I/O failures become EbEncryptionException naming the
                // URI.
                certbyte = Load(argUri);
            }
            catch (FileNotFoundException)
            {
                throw;
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("cert load failed. (uri=" + argUri + ")", ex);
            }

            if (isDebugDetail)
            {
                Debug("LoadCertificates(string)", "byte->X509Certificate start");
            }

            MemoryStream certms = new MemoryStream(certbyte);
            EbCertChain cc = null;

            try
            {
                // The bytes are parsed by EbCertChain.CreateInstance; the stream is closed in the
                // finally block even when parsing throws, and close errors are only logged.
                cc = EbCertChain.CreateInstance(certms);
            }
            finally
            {
                if (certms != null)
                {
                    try
                    {
                        certms.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
            if (isDebugDetail)
            {
                Debug("LoadCertificates(string)", "byte->EbCertChain end");
            }
            return cc;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLを取得する
        /// </summary>
        ///	<param name="argCert">X509証明書(.net)</param>
        ///	<returns>X509CRL(Bouncycastle)</returns>
        public X509Crl LoadCRL(X509Certificate2 argCert)
        {
            // The key chosen by GetUri depends on the base name, so this overload finds CRL
            // locations only on a "crls" instance; on any other base name it looks up the issuer
            // DN key.
            string uri = GetUri(argCert);
            if (uri == null)
            {
                X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
                IDictionary symbols = X509Name.RFC2253Symbols;

                String issuerDN = PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, (IDictionary)symbols);
                throw new FileNotFoundException("crl not found issuerDN=" + issuerDN);
            }
            // Unlike LoadCertChain, no home-path rooting is done here, so the location goes to
            // Load exactly as the bundle and prefix produced it.
            return LoadCRL(uri);
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// CRL URIからCRLを作成する
        /// </summary>
        ///	<param name="argUri">CRL URI</param>
        ///	<returns>X509CRL(Bouncycastle)</returns>
        public X509Crl LoadCRL(String argUri)
        {
            if (isDebugPrint)
            {
                Debug("LoadCRL(string)", "uri=" + argUri);
            }
            byte[] crlbyte = null;
            try
            {
                crlbyte = Load(argUri);
            }
            catch (FileNotFoundException)
            {
                // FileNotFoundException passes through unchanged so callers see a missing CRL
                // distinctly; other I/O errors are wrapped in a plain Exception with the URI.
                throw;
            }
            catch (IOException ex)
            {
                throw new Exception("crl load failed. (uri=" + argUri + ")", ex);
            }

            if (isDebugDetail)
            {
                Debug("LoadCRL(string)", "byte->X509Crl start");
            }

            MemoryStream crlms = new MemoryStream(crlbyte);
            X509Crl xc = null;

            try
            {
                X509CertificateParser certificateParser = new X509CertificateParser();
                X509CrlParser crlParser = new X509CrlParser();
                // X509CrlParser reads the CRL from the byte array, and the result is wrapped as
                // EbX509CRL so later calls receive the same type that Convert would produce.
                xc = Convert(crlParser.ReadCrl(crlms.ToArray()));
            }
            finally
            {
                if (crlms != null)
                {
                    try
                    {
                        crlms.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
            if (isDebugDetail)
            {
                Debug("LoadCRL(string)", "byte->X509Crl end");
            }
            return xc;

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// URLからバイト配列を読み込む
        /// </summary>
        ///	<param name="argUri">URL</param>
        ///	<exception cref="System.IO.FileNotFoundException">URLからファイル読込ができない場合</exception>
        ///	<returns>バイト配列</returns>
        public byte[] Load(String argUri)
        {
            if (isDebugTrace)
            {
                Debug("Load(string)", "START");
            }
            // WebClient.OpenRead resolves the scheme, so the same code reads file:, http: and
            // other URIs the platform supports. A WebException from it or from reading is reported
            // as FileNotFoundException carrying only its message.
            WebClient wc = new System.Net.WebClient();
            Stream ws = null;
            MemoryStream wms = new MemoryStream();
            StreamReader wsr = null;

            if (isDebugDetail)
            {
                Debug("Load(string)", "openStream URL=" + argUri);
            }
            try
            {
                ws = wc.OpenRead(argUri);
                wsr = new StreamReader(ws);

                int i;
                // Copies the response one byte at a time until ReadByte returns -1, so the whole
                // resource is held in memory before parsing.
                while ((i = ws.ReadByte()) != -1)
                {
                    // ReadByte returns 0 to 255 here (the -1 end marker ends the loop), so the
                    // string round trip always yields a valid byte.
                    wms.WriteByte(Byte.Parse(i.ToString()));
                }
            }
            catch (WebException ex)
            {
                throw new FileNotFoundException(ex.Message);
            }
            finally
            {
                // Closing the reader also closes the response stream under it. The guard tests ws
                // because the reader is created right after ws is opened; if OpenRead itself
                // fails, ws is null and nothing needs closing. Close errors are logged, not
                // thrown.
                if (ws != null)
                {
                    try
                    {
                        wsr.Close();
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }

            // An empty resource gives a zero-length array, which is passed on to the parser.
            Byte[] wbyte = wms.ToArray();

            if (isDebugDetail)
            {
                Debug("Load(string)", "read length=" + wbyte.Length);
            }
            if (isDebugTrace)
            {
                Debug("Load(string)", "END");
            }
            return wbyte;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// ファイルのMapオブジェクトからFile DN（X500準拠のDN)とFileの配列 を作成する
        /// </summary>
        ///	<param name="argEnumerator">List(Hashtable(file,entryDN))</param>
        ///	<returns>File DNとFileの配列</returns>
        public Dictionary<string, object> CreateProperties(System.Collections.IEnumerator argEnumerator)
        {
            // Expects an enumerator of DictionaryEntry, as produced by enumerating an IDictionary,
            // whose values are maps with "entryDN" and "file" entries, the shape built by
            // GetObject. A duplicate entryDN makes Dictionary.Add throw ArgumentException, and a
            // null entryDN throws ArgumentNullException.
            Dictionary<string, object> result = new Dictionary<string, object>();

            while (argEnumerator.MoveNext())
            {
                DictionaryEntry o = (DictionaryEntry)argEnumerator.Current;
                IDictionary table = (IDictionary)o.Value;

                String nKey = (string)table["entryDN"];
                object val = table["file"];
                result.Add(nKey, val);
            }
            return result;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509XCertificateList.ListからFileDN(X500準拠のDN)とX509Certificateの配列、FIleDNとX509CRLの配列を作る
        /// </summary>
        ///	<param name="argList">X509XCertificateList.List</param>
        ///	<returns>ファイルDN配列</returns>
        public ICollection<Dictionary<string, Object>> GetObject(List<object> argList)
        {
            // Each element must be an X509Certificate2 or an X509Crl; any other object fails the
            // X509Crl cast. Each result entry pairs the encoded DN key from GetEntryDNwithKind
            // with the original object, and entries with a null key are skipped.
            List<Dictionary<string, Object>> result = new List<Dictionary<string, Object>>();

            foreach (Object cert in argList)
            {
                Dictionary<string, object> opt = new Dictionary<string, object>();
                string keyname = null;
                if (cert is X509Certificate2)
                {
                    keyname = GetEntryDNwithKind((X509Certificate2)cert);
                }
                else
                {
                    keyname = GetEntryDNwithKind((X509Crl)cert);
                }
                if (keyname != null)
                {
                    opt.Add("entryDN", keyname);
                    opt.Add("file", cert);
                    result.Add(opt);
                }
            }
            return result;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509Extensionにbasic constraints が入っているかどうか
        /// </summary>
        ///	<param name="argExtension">X509Extension 拡張子リスト</param>
        ///	<returns>basic constraints が入っていればTRUE</returns>
        public bool IsBasicConstraints(X509ExtensionCollection argExtension)
        {
            System.Security.Cryptography.X509Certificates.X509Extension ext = argExtension["2.5.29.19"];
            if (ext == null)
            {
                return false;
            }
            // The raw extension bytes are wrapped in a DER OCTET STRING and re-encoded, so
            // EbBasicConstraints receives the tag and length plus the extension value, not the
            // bare RawData. The same wrapping is used for every extension parser in this class.
            DerBoolean critical = DerBoolean.GetInstance(ext.Critical);
            Asn1OctetString asn1OctetString = new DerOctetString(ext.RawData);
            X509Extension wrk = new X509Extension(critical, asn1OctetString);

            byte[] value = wrk.Value.GetEncoded();

            try
            {
                EbBasicConstraints bc = new EbBasicConstraints(value);
                // Returns the CA flag from the extension; an unparsable extension is reported as
                // EbEncryptionException.
                return bc.IsCa();
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("IsBasicConstraints(X509Extension) basicConstraints encode error", ex);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLにonlyContainsUserCertsが設定されているか
        /// </summary>
        ///	<param name="argCrl">X509CRL</param>
        ///	<returns>true onlyContainsUserCertsが存在したら</returns>
        public bool IsOnlyContainsUserCerts(X509Crl argCrl)
        {
            // A CRL without an issuing distribution point throws CrlException; GetCrlKind catches
            // exactly that case and treats the CRL as non-ARL.
            DerObjectIdentifier ism = new DerObjectIdentifier(X509Extensions.IssuingDistributionPoint.Id);
            if (argCrl.GetExtensionValue(ism) == null)
            {
                throw new CrlException("IsOnlyContainsUserCerts(X509Crl) issuingDistributionPoint not found");
            }
            // The extension is taken from the parsed TBS structure through BouncyCastle and
            // rebuilt as a .NET X509Extension, so the same octet-string wrapping as
            // IsBasicConstraints produces the bytes EbIssuingDistributionPoint expects.
            X509Extension ext = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(ism);
            System.Security.Cryptography.X509Certificates.X509Extension x509ext = new System.Security.Cryptography.X509Certificates.X509Extension(ism.Id, ext.Value.GetOctets(), (bool)ext.IsCritical);

            DerBoolean critical = DerBoolean.GetInstance(x509ext.Critical);
            Asn1OctetString asn1OctetString = new DerOctetString(x509ext.RawData);
            X509Extension wrk = new X509Extension(critical, asn1OctetString);

            byte[] value = wrk.Value.GetEncoded();
            try
            {
                EbIssuingDistributionPoint idp = new EbIssuingDistributionPoint(value);
                // Reports the onlyContainsUserCerts flag from the parsed issuing distribution
                // point.
                return idp.IsOnlyContainsUserCerts();
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("IsOnlyContainsUserCerts(X509Crl) issuingDistributionPoint encode error", ex);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLにonlyContainsCACertsが設定されているか
        /// </summary>
        ///	<param name="argCrl">X509CRL</param>
        ///	<return>true onlyContainsCACertsが存在したら</return>
        public bool IsOnlyContainsCACerts(X509Crl argCrl)
        {
            // Same extraction as IsOnlyContainsUserCerts; only the flag read from the parsed
            // extension differs.
            DerObjectIdentifier ism = new DerObjectIdentifier(X509Extensions.IssuingDistributionPoint.Id);
            if (argCrl.GetExtensionValue(ism) == null)
            {
                throw new CrlException("IsOnlyContainsCACerts(X509Crl) issuingDistributionPoint not found");
            }
            X509Extension ext = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(ism);
            System.Security.Cryptography.X509Certificates.X509Extension x509ext = new System.Security.Cryptography.X509Certificates.X509Extension(ism.Id, ext.Value.GetOctets(), (bool)ext.IsCritical);

            DerBoolean critical = DerBoolean.GetInstance(x509ext.Critical);
            Asn1OctetString asn1OctetString = new DerOctetString(x509ext.RawData);
            X509Extension wrk = new X509Extension(critical, asn1OctetString);

            byte[] value = wrk.Value.GetEncoded();
            try
            {
                EbIssuingDistributionPoint idp = new EbIssuingDistributionPoint(value);
                // GetCrlKind labels the CRL "ARL" when this returns true.
                return idp.IsOnlyContainsCACerts();
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("IsOnlyContainsCACerts(X509Crl) issuingDistributionPoint encode error", ex);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書のCA発行先URIを取得する
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        ///	<param name="argIsUsedIssuerDN">issuerDNが該当するuriがないと、issuerdnをキーを返す場合にTrue</param>
        ///	<returns>
        /// uriが入った配列(0番目)。<br>
        /// argIsUsedIssuerDNがFalseで該当したuriがない場合nullを返す<br>
        /// uri形式は&quot;ldap://localhost:389/CN=Entrust%20Certification%20Authority%20-%20L1C,OU=%28c%29%202008%20Entrust%2C%20Inc.,OU=www.entrust.net%2FCPS%20is%20incorporated%20by%20reference,O=Entrust%2C%20Inc.,C=US&quot;
        /// </returns>

        public List<string> GetCRLDistributionPoints(X509Certificate2 argCert, bool argIsUsedIssuerDN)
        {
            // Collects the CRL locations named in a certificate. Directory names are preferred,
            // LDAP URIs are used only when no directory name has been found yet, and the issuer DN
            // is the fallback when argIsUsedIssuerDN is true.
            if (isDebugTrace)
            {
                Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "START");
            }
            List<string> result = new List<string>();
            System.Security.Cryptography.X509Certificates.X509Extension extCrlDistPoints = argCert.Extensions["2.5.29.31"];
            if (extCrlDistPoints == null)
            {
                if (isDebugPrint)
                {
                    Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "warning cRLDistributionPoints not found");
                }
                // With the flag set, a certificate lacking the extension still yields a usable
                // key: a single-element list holding the issuer DN in RFC 2253 form.
                if (argIsUsedIssuerDN)
                {
                    X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
                    IDictionary symbols = X509Name.RFC2253Symbols;

                    result.Add(PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, (IDictionary)symbols));
                    return result;
                }

                // Without the flag, the project's CertificateException is thrown, not
                // BouncyCastle's.
                throw new jp.or.telredor.ebidfw.common.exception.CertificateException("cRLDistributionPoints not found");
            }
            // Same DER OCTET STRING wrapping as the other extension parsers, so
            // EbCRLDistributionPoints receives the full encoded form.
            DerBoolean critical = DerBoolean.GetInstance(extCrlDistPoints.Critical);
            Asn1OctetString asn1OctetString = new DerOctetString(extCrlDistPoints.RawData);
            X509Extension wrk = new X509Extension(critical, asn1OctetString);
            byte[] value = wrk.Value.GetEncoded();
            try
            {
                EbCRLDistributionPoints cdp = new EbCRLDistributionPoints(value);
                System.Collections.ArrayList store = cdp.getDistributionPoints();
                // Walks every distribution point, and each point's directory names are always
                // added. The URI scan runs only while the list is still empty, so it is cumulative
                // across points: once any point has contributed a DN or LDAP URI, later points'
                // URIs are skipped. For example, point 1 with only an LDAP URI and point 2 with a
                // DN give [uri, dn].
                for (int dpCnt = 0; dpCnt < store.Count; dpCnt++)
                {

                    EbGeneralNames gname = ((EbDistributionPoint)store[dpCnt]).GetDistributionPointName().GetFullName();
                    System.Collections.ArrayList gdn = gname.GetDirectoryName();

                    for (int gnCnt = 0; gnCnt < gdn.Count; gnCnt++)
                    {
                        string opt = ((EbGeneralName)(gdn[gnCnt])).GetName().ToString();
                        result.Add(opt); // moj対応
                        if (isDebugPrint)
                        {
                            Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "dn=" + opt);
                        }
                    }
                    if (result.Count == 0)
                    {
                        gdn = gname.GetUniformResourceIdentifier();
                        for (int gnCnt = 0; gnCnt < gdn.Count; gnCnt++)
                        {
                            string opt = ((EbGeneralName)(gdn[gnCnt])).GetName().ToString();
                            // Only LDAP URIs are kept; http or other URIs are ignored, so a
                            // certificate that lists only http locations falls through to the
                            // empty-list handling below.
                            if (EbLdapURI.IsLdapURI(opt))
                            {
                                result.Add(opt);
                                if (isDebugPrint)
                                {
                                    Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "uri=" + opt);
                                }
                            }
                        }
                    }
                }
                // Reached when no point supplied a directory name or an LDAP URI.
                if (result.Count == 0)
                {
                    if (isDebugPrint)
                    {
                        Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "warning cRLDistributionPoints DN or URI not found");
                    }
                    if (argIsUsedIssuerDN)
                    {
                        X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
                        IDictionary symbols = X509Name.RFC2253Symbols;

                        // When the extension gives neither a directory name nor an LDAP URI, the
                        // fallback key is the issuer DN, as when the extension is missing.
                        result.Add(PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, (IDictionary)symbols));
                        return result;
                    }
                    throw new jp.or.telredor.ebidfw.common.exception.CertificateException("DN or URI not found");
                }
                if (isDebugTrace)
                {
                    Debug("GetCRLDistributionPoints(X509Certificate2,bool)", "END");
                }
                return result;
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("cRLDistributionPoints read error:" + ex.Message, ex);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLのIsserdist指摘点を取得する
        /// </summary>
        ///	<param name="argCrl">X509CRL</param>
        ///	<param name="argIsUsedIssuerDN">0番目以降に該当したDNがないと、issuerdnをキーを返す場合にTrue</param>
        ///	<return>
        /// 0番目にuriが、情報公開DNがuri化されてない場合にソレが入った配列。<br>
        /// argIsUsedIssuerDNがFalseで該当したDNがない場合nullを返す。<br>
        /// idpのURIがないとき<br>
        /// + 発行先DNがldapスキーマ<br>
        /// + argIsUsedIssuerDNがTrueの場合<br>
        /// + 発行者DNがあれば、発行者DNがキー<br>
        /// + 発行者DNがLdapスキーマ<br>
        /// + 発行者DNもなければ、DNをそのまま返す<br>
        /// </return>
        public List<string> GetIssuingDistributionPoint(X509Crl argCrl, bool argIsUsedIssuerDN)
        {
            if (isDebugTrace)
            {
                Debug("GetIssuingDistributionPoint(X509Crl,bool)", "START");
            }

            // The issuer DN is computed up front because three separate fallback paths below
            // return it.
            IDictionary symbols = X509Name.RFC2253Symbols;
            string issuerdn = PrincipalUtilities.GetIssuerX509Principal(argCrl).ToString(true, (IDictionary)symbols);
            List<string> result = new List<string>();
            // Held only to put the CRL into exception messages.
            X509Crl wrkx = argCrl;
            DerObjectIdentifier ism = new DerObjectIdentifier(X509Extensions.IssuingDistributionPoint.Id);
            // A CRL without the extension yields the issuer DN when the flag is set and throws
            // CrlException otherwise.
            if (argCrl.GetExtensionValue(ism) == null)
            {
                if (isDebugPrint)
                {
                    Debug("GetIssuingDistributionPoint(X509Crl,bool)", "issuingDistributionPoint not found");
                }
                if (argIsUsedIssuerDN)
                {
                    result.Add(issuerdn);
                    return result;
                }

                throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint not found:" + wrkx);
            }
            // As in IsOnlyContainsUserCerts, the extension is read from the TBS structure and
            // rewrapped before EbIssuingDistributionPoint parses it.
            X509Extension ext = TbsCertificateList.GetInstance(Asn1Object.FromByteArray(argCrl.GetTbsCertList())).Extensions.GetExtension(ism);

            System.Security.Cryptography.X509Certificates.X509Extension x509ext = new System.Security.Cryptography.X509Certificates.X509Extension(ism.Id, ext.Value.GetOctets(), (bool)ext.IsCritical);

            DerBoolean critical = DerBoolean.GetInstance(x509ext.Critical);
            Asn1OctetString asn1OctetString = new DerOctetString(x509ext.RawData);
            X509Extension wrk = new X509Extension(critical, asn1OctetString);

            byte[] value = wrk.Value.GetEncoded();
            try
            {
                EbIssuingDistributionPoint idp = new EbIssuingDistributionPoint(value);
                EbDistributionPointName dname = idp.GetDistributionPointName();
                // An issuing distribution point can carry only scope flags and no name; that case
                // takes the same issuer DN or CrlException fallback as a missing extension.
                if (dname == null)
                {
                    if (isDebugPrint)
                    {
                        Debug("GetIssuingDistributionPoint(X509Crl,bool)", "distributionPointName not found");
                    }
                    if (argIsUsedIssuerDN)
                    {
                        result.Add(issuerdn);
                        return result;
                    }

                    throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) distributionPointName not found:" + wrkx);
                }
                EbGeneralNames gname = dname.GetFullName();
                // Directory names take priority; if there are any, URIs are never consulted.
                foreach (Object o in gname.GetDirectoryName())
                {
                    string opt = ((EbGeneralName)o).GetName().ToString();
                    if (isDebugPrint)
                    {
                        Debug("GetIssuingDistributionPoint(X509Crl,bool)", "dn=" + opt);
                    }
                    result.Add(opt);
                }
                if (result.Count == 0)
                {
                    // Runs only when no directory name exists, and keeps only LDAP URIs, so a CRL
                    // whose name lists only http URIs ends up with an empty list.
                    foreach (Object o in gname.GetUniformResourceIdentifier())
                    {
                        string opt = ((EbGeneralName)o).GetName().ToString();
                        if (EbLdapURI.IsLdapURI(opt))
                        {
                            if (isDebugPrint)
                            {
                                Debug("GetIssuingDistributionPoint(X509Crl,bool)", "uri=" + opt);
                            }
                            result.Add(opt);
                        }
                    }
                }
                // On fallback, the issuer DN is added and control falls through to the common
                // return instead of returning early.
                if (result.Count == 0)
                {
                    if (isDebugPrint)
                    {
                        Debug("GetIssuingDistributionPoint(X509Crl,bool)", "issuingDistributionPoint DN or URI not found");
                    }
                    if (argIsUsedIssuerDN)
                    {
                        result.Add(issuerdn);
                    }
                    else
                    {

                        throw new CrlException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint DN or URI not found :" + wrkx);
                    }
                }
                if (isDebugTrace)
                {
                    Debug("GetIssuingDistributionPoint(X509Crl,bool)", "END");
                }
                return result;
            }
            catch (IOException ex)
            {
                throw new EbEncryptionException("GetIssuingDistributionPoint(X509Crl,bool) issuingDistributionPoint read error:" + ex.Message, ex);
            }
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書タイプを取得する
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        ///	<returns>
        ///	署名用,暗号用<br>
        ///	相互<br>
        ///	ブリッジCA_TO<br>
        ///	ブリッジCA_BY<br>
        ///	このCA発行先<br>
        ///	このCA発行元<br>
        ///	空文字<br>
        /// </returns>
        public String GetCertificateKind(X509Certificate2 argCert)
        {
            // Uses the bridge table from EbBridgeDN.GetBridgeMap() as the default.
            return this.GetCertificateKind(argCert, EbBridgeDN.GetBridgeMap());

        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509証明書タイプを取得する
        /// </summary>
        ///	<param name="argCert">X509証明書</param>
        ///	<param name="argBridge">ブリッジ認証局ハッシュ</param>
        ///	<returns>
        ///	相互認証<br>
        ///	ブリッジCAへ<br>
        ///	ブリッジCAから<br>
        ///	ブリッジCAへ<br>
        ///	ブリッジCAから<br>
        ///	ブリッジCA発行<br>
        ///	ブリッジCA取得<br>
        ///	空文字<br>
        /// </returns>
        public String GetCertificateKind(X509Certificate2 argCert, Dictionary<string, string> argBridge)
        {
            X509Certificate2 thisCert = Convert(argCert);
            X509Certificate cert = DotNetUtilities.FromX509Certificate(argCert);
            IDictionary symbols = X509Name.RFC2253Symbols;

            // Both DNs use the same RFC 2253 rendering, so the equality test and the bridge-table
            // lookups depend on the table keys being written in exactly this form.
            String issuerDN = PrincipalUtilities.GetIssuerX509Principal(cert).ToString(true, symbols);
            String subjectDN = PrincipalUtilities.GetSubjectX509Principal(cert).ToString(true, symbols);
            // A self-issued certificate is classed "" when it has no authority key identifier or
            // when that identifier equals its subject key identifier, and LINK otherwise. For
            // example, AKI "AB01" and SKI "AB01" give "", while AKI "AB01" and SKI "CD02", or an
            // SKI missing while AKI is present, give LINK.
            if (issuerDN.Equals(subjectDN))
            {
                String authorityKey = GetAuthorityKeyIdentifier(thisCert.Extensions);
                String subjectKey = GetSubjectKeyIdentifier(thisCert.Extensions);
                if (authorityKey.Equals("") || authorityKey.Equals(subjectKey))
                {
                    return "";
                }
                return Link;
            }
            // The issuer is checked before the subject, so a certificate whose issuer and subject
            // are both in the table is classed TO_CA.
            if (argBridge.ContainsKey(issuerDN))
            {
                return IssuedToThisCa;
            }
            if (argBridge.ContainsKey(subjectDN))
            {
                return IssuedByThisCa;
            }
            return "";
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// X509CRLタイプを取得する
        /// </summary>
        ///	<param name="argCrl">X509CRL</param>
        ///	<returns>ARL | 空文字</returns>
        public String GetCrlKind(X509Crl argCrl)
        {
            // Returns "ARL" when the CRL's issuing distribution point sets onlyContainsCACerts,
            // and "" otherwise.
            String result = "";

            try
            {

                if (this.IsOnlyContainsCACerts(argCrl))
                {
                    result = "ARL";
                }
            }
            catch (CrlException ex)
            {
                IDictionary symbols = X509Name.RFC2253Symbols;
                String issuerDN = PrincipalUtilities.GetIssuerX509Principal(argCrl).ToString(true, symbols);

                logger.Error("warning: " + issuerDN + " " + ex.Message);
            }
            return result;
        }

        //-----------------------------------------------------------------------
        /// <summary>
        /// デバッグメッセージを出力する
        /// </summary>
        ///	<param name="argMethod">メソッド名</param>
        ///	<param name="argMessage">メッセージ</param>
        internal void Debug(String argMethod, String argMessage)
        {
            // isDebugOn alone decides whether anything is written, even when a caller has already
            // tested isDebugTrace, isDebugPrint or isDebugDetail.
            if (isDebugOn == false)
            {
                return;
            }
            DateTime dateTime = System.DateTime.Now;
            // Each message carries a local timestamp with milliseconds, the class name, the
            // calling method's label, the base name and the text, and is sent to log4net at Debug
            // level.
            String message = dateTime.ToString("yyyy/MM/dd' 'HH:mm:ss.fff") + " " + className + " "
                + argMethod + " " + baseName + " " + argMessage;
            logger.Debug(message);
        }

    }
}

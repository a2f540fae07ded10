/*
 * Builds a read-only profile of an X.509 certificate's issuer and subject names. The constructor
 * clears the name fields through Init, then takes one of two paths. If the issuer name equals
 * dnMoj exactly, AnalyzeMojCert reads the issuer DN and takes the subject's corporate fields from
 * the extension under regCorpInfoOid. For any other certificate, Analyze reads both the issuer and
 * the subject DN. Both DN parsers prefer the first directory name in the issuer or subject
 * alternative name extension, and fall back to the certificate's own DN. The string getters return
 * the parsed fields through Convert, and the static helpers decode single extensions from any
 * extension collection.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Asn1.X509;
using log4net;
using jp.or.telredor.ebidfw.common.utility.crypto.x509extentions;
using System.Reflection;
using System.Collections;
using Org.BouncyCastle.Asn1;
using X509Extension = System.Security.Cryptography.X509Certificates.X509Extension;
using BcX509Extension = Org.BouncyCastle.Asn1.X509.X509Extension;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// 証明書プロファイルのクラス。
    /// 各国、機関ごとの証明書プロファイル形態の違いを吸収し、
    /// デフォルトの形態に機関名を移し替える。
    /// </summary>
    public class EbCertificateProfile
    {
        /// <summary>
        /// OID of the extension that AnalyzeMojCert decodes into the subject's corporate fields. It
        /// is looked up by this dotted string in the .NET extension collection.
        /// </summary>
        private static readonly String regCorpInfoOid = "1.2.392.100300.1.1.3";
        /// <summary>
        /// Issuer name that selects the special parsing path. IsMojCertificate compares its
        /// .NET-rendered Name string with the certificate's issuer Name, so the attributes must
        /// appear in the same order and spelling to match.
        /// </summary>
        private static readonly X500DistinguishedName dnMoj = new X500DistinguishedName("CN=Registrar of Tokyo Legal Affairs Bureau, OU=Ministry of Justice, O=Japanese Government, C=JP");

        /// <summary>
        /// Certificate given to the public constructor. The parsers and the instance extension
        /// getters read it from this field.
        /// </summary>
        private X509Certificate2 cert;

        /// <summary>
        /// Issuer fields filled by ParseIssuerDN. Init does not reset countryName, so it stays null
        /// when the issuer has no C attribute.
        /// </summary>
        private String countryName;
        private String organizationName;
        private String organizationalUnitName;
        /// <summary>
        /// Holds one entry per OU value. It stays null when there are none, and the list getter
        /// then returns an empty list.
        /// </summary>
        private List<String> organizationalUnitNameList;
        private String commonName;

        /// <summary>
        /// Subject fields. On the special path they come from the extension, with only the country
        /// taken from the subject DN; otherwise ParseSubjectDN sets them. The registered number,
        /// director title and registry office are only set on the special path and stay empty
        /// strings otherwise.
        /// </summary>
        private String subjectCountryName;
        private String subjectCorporateName;
        private List<String> subjectCorporateUnitNameList;
        private String subjectCorporateAddress;
        private String subjectCommonName;
        private String subjectRegisteredNumber;
        private String subjectDirectorTitle;
        private String subjectRegistryOffice;
        /// <summary>
        /// Holds the messages added when AnalyzeMojCert catches an IOException. GetDebugList hands
        /// out this same list, not a copy.
        /// </summary>
        internal List<String> debugList;
        /// <summary>
        /// Result of IsMojCertificate, taken once in the constructor; the same value chose the
        /// parsing path.
        /// </summary>
        private bool isMojCert;
        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        internal EbCertificateProfile()
        {
        }

        /// <summary>
        /// 新しい EbCertificateProfileを生成する。
        /// </summary>
        /// <param name="argCert">　X509証明書</param>
        public EbCertificateProfile(X509Certificate2 argCert)
        {
            // The certificate is stored before the parsers run because ParseIssuerDN and
            // ParseSubjectDN read it from the field rather than taking it as a parameter.
            this.cert = argCert;
            Init();

            this.isMojCert = IsMojCertificate(this.cert);
            if (this.isMojCert)
            {
                AnalyzeMojCert();
            }
            else
            {
                Analyze();
            }
        }

        /// <summary>
        /// 新しい EbCertificateProfileを生成する。
        /// </summary>
        /// <param name="argCert">argCert X509証明書</param>
        /// <returns>生成したEbCertificateProfile</returns>
        public static EbCertificateProfile GetInstance(X509Certificate2 argCert)
        {
            return new EbCertificateProfile(argCert);
        }

        /// <summary>
        /// デバッグ情報のリストを返す。
        /// </summary>
        /// <returns>デバッグ情報のリスト</returns>
        public List<String> GetDebugList()
        {
            return this.debugList;
        }

        /// <summary>
        /// 国名を返す。
        /// </summary>
        /// <returns>国名</returns>
        public String GetCountryName()
        {
            return Convert(this.countryName);
        }

        /// <summary>
        /// 機関名を返す。
        /// </summary>
        /// <returns>機関名</returns>
        public String GetOrganizationName()
        {
            return Convert(this.organizationName);
        }

        /// <summary>
        /// 機関単位名を返す。
        /// </summary>
        /// <returns>機関単位名</returns>
        public String GetOrganizationalUnitName()
        {
            return Convert(this.organizationalUnitName);
        }

        /// <summary>
        /// 機関単位名を返す。
        /// </summary>
        /// <returns>機関名</returns>
        public List<String> GetOrganizationalUnitNameList()
        {
            // A fresh list is built on each call, so callers cannot change the stored OU values
            // through the result. An absent list yields an empty result.
            List<String> ret = new List<String>();
            if (this.organizationalUnitNameList != null)
            {
                foreach (String wWk in this.organizationalUnitNameList)
                {   
                    ret.Add(Convert(wWk));
                }
            }
            return ret;
        }

        /// <summary>
        /// commonNameを返す。
        /// </summary>
        /// <returns>commonName</returns>
        public String GetCommonName()
        {
            return Convert(this.commonName);
        }

        /// <summary>
        /// 国名を返す。
        /// </summary>
        /// <returns>国名</returns>
        public String GetSubjectCountryName()
        {
            // Set from the first C attribute of the subject name on both paths. It is null if
            // there is none, since Init leaves subjectCountryName untouched.
            return Convert(this.subjectCountryName);
        }

        /// <summary>
        /// commonNameを返す。
        /// </summary>
        /// <returns>subjectCommonName</returns>
        public String GetSubjectCommonName()
        {
            return Convert(this.subjectCommonName);
        }
        /// <summary>
        /// 機関名を返す。
        /// </summary>
        /// <returns>機関名</returns>
        public String GetSubjectCorporateName()
        {
            return Convert(this.subjectCorporateName);
        }

        /// <summary>
        /// 機関単位名を返す。
        /// </summary>
        /// <returns>機関名</returns>
        public List<String> GetSubjectCorporateUnitNameList()
        {
            // AnalyzeMojCert never fills this list, so certificates on the special path always get
            // an empty result here.
            List<String> ret = new List<String>();
            if (this.subjectCorporateUnitNameList != null)
            {
                foreach (String wWk in this.subjectCorporateUnitNameList)
                {
                    ret.Add(Convert(wWk));
                }
            }
            return ret;
        }

        /// <summary>
        /// Subject登記番号名を返す。
        /// </summary>
        /// <returns>subjectRegisteredNumber</returns>
        public String GetSubjectRegisteredNumber()
        {
            return Convert(this.subjectRegisteredNumber);
        }

        /// <summary>
        /// Subject会社住所を返す。
        /// </summary>
        /// <returns>subjectCorporateAddress</returns>
        public String GetSubjectCorporateAddress()
        {
            return Convert(this.subjectCorporateAddress);
        }

        /// <summary>
        /// Subject職位を返す。
        /// </summary>
        /// <returns>subjectDirectorTitle</returns>
        public String GetSubjectDirectorTitle()
        {
            return Convert(this.subjectDirectorTitle);
        }

        /// <summary>
        /// Subject登記所を返す。
        /// </summary>
        /// <returns>subjectRegistryOffice</returns>
        public String GetSubjectRegistryOffice()
        {
            return Convert(this.subjectRegistryOffice);
        }

        /// <summary>
        /// 法務省発行の証明書かどうかを返す。
        /// </summary>
        /// <returns>法務省発行の証明書の場合true</returns>
        public bool IsMojCertificate()
        {
            return this.isMojCert;
        }

        /// <summary>
        /// 証明書のAuthorityKeyIdentifierを返す。
        /// </summary>
        /// <returns>EbAuthorityKeyIdentifier</returns>
        public EbAuthorityKeyIdentifier GetAuthorityKeyIdentifier()
        {
            // Delegates to the static overload with this certificate's extensions. It returns null
            // when the certificate has no such extension.
            return GetAuthorityKeyIdentifier(this.cert.Extensions);
        }

        /// <summary>
        /// 証明書のEbSubjectKeyIdentifierを返す。
        /// </summary>
        /// <returns>EbSubjectKeyIdentifier</returns>
        public EbSubjectKeyIdentifier GetSubjectKeyIdentifier()
        {
            return GetSubjectKeyIdentifier(this.cert.Extensions);
        }

        /// <summary>
        /// 証明書のIssuerAltNameを取得する。
        /// </summary>
        /// <param name="argCertificate">X509証明書</param>
        /// <returns>IssuerAltName</returns>
        public static String GetIssuerAltNameString(X509Certificate2 argCertificate)
        {
            // Only the first entry of the list returned by GetDirectoryName is used; any further
            // directory names are ignored.
            EbIssuerAltName wIssuerAltName = GetIssuerAltName(argCertificate.Extensions);

            if (wIssuerAltName != null)
            {
                ArrayList wList = wIssuerAltName.GetGeneralNames().GetDirectoryName();

                if (wList.Count > 0)
                {
                    return ((EbGeneralName)wList[0]).GetName().ToString();
                }
            }

            // Fallback is the issuer DN as rendered by BouncyCastle, with reverse set to true and
            // its default attribute symbols. That rendering gives keys such as C, O and OU, which
            // ParseIssuerDN matches.
            X509Certificate wBCardCert = DotNetUtilities.FromX509Certificate(argCertificate);
            IDictionary wD = X509Name.DefaultSymbols;

            return PrincipalUtilities.GetIssuerX509Principal(wBCardCert).ToString(true, wD);
        }

        /// <summary>
        /// 証明書のSubjectAltNameを取得する。
        /// </summary>
        /// <param name="argCertificate">X509証明書</param>
        /// <returns>SubjectAltName</returns>
        public static String GetSubjectAltNameString(X509Certificate2 argCertificate)
        {
            // Same selection as GetIssuerAltNameString, applied to the SubjectAltName extension
            // and, as fallback, to the subject DN.
            EbSubjectAltName wSubjectAltName = GetSubjectAltName(argCertificate.Extensions);

            if (wSubjectAltName != null)
            {
                ArrayList wList = wSubjectAltName.GetGeneralNames().GetDirectoryName();

                if (wList.Count > 0)
                {
                    return ((EbGeneralName)wList[0]).GetName().ToString();
                }
            }

            X509Certificate wBCardCert = DotNetUtilities.FromX509Certificate(argCertificate);
            IDictionary wD = X509Name.DefaultSymbols;

            return PrincipalUtilities.GetSubjectX509Principal(wBCardCert).ToString(true, wD);
        }

        /// <summary>
        /// 証明書のSubjectAltNameを返す。
        /// </summary>
        /// <returns>SubjectAltName</returns>
        public EbSubjectAltName GetSubjectAltName()
        {
            return GetSubjectAltName(this.cert.Extensions);
        }

        public static bool IsMojCertificate(X509Certificate2 argCert)
        {
            // String.Equals compares ordinally and case-sensitively here. Any difference in
            // spacing, case or attribute order between the rendered names gives false.
            return dnMoj.Name.Equals(argCert.IssuerName.Name);
        }

        /// <summary>
        /// 指定された拡張領域から証明書のAuthorityKeyIdentifierを返す
        /// </summary>
        /// <param name="argExtension">X509拡張領域</param>
        /// <returns>EbAuthorityKeyIdentifier</returns>
        public static EbAuthorityKeyIdentifier GetAuthorityKeyIdentifier(X509ExtensionCollection argExtension)
        {
            // The indexer returns null when the certificate lacks this extension, and that null is
            // passed on to the caller.
            X509Extension wExtension = argExtension[X509Extensions.AuthorityKeyIdentifier.Id];

            if (wExtension != null)
            {
                DerBoolean wCritical = DerBoolean.GetInstance(wExtension.Critical);
                // RawData is the bare extension value. Wrapping it in a DER OCTET STRING and
                // taking GetEncoded gives tag, length and value bytes, and that wrapped form is
                // what the identifier constructor receives. The criticality flag does not change
                // the encoded value.
                Asn1OctetString wExtnValue = new DerOctetString(wExtension.RawData);
                BcX509Extension wX509Extension = new BcX509Extension(wCritical, wExtnValue);

                return new EbAuthorityKeyIdentifier(wX509Extension.Value.GetEncoded());
            }

            return null;
        }

        /// <summary>
        /// 指定された拡張領域から証明書のEbSubjectKeyIdentifierを返す。
        /// </summary>
        /// <param name="argExtension">X509拡張領域</param>
        /// <returns>EbSubjectKeyIdentifier</returns>
        public static EbSubjectKeyIdentifier GetSubjectKeyIdentifier(X509ExtensionCollection argExtension)
        {
            // Same OCTET STRING wrapping as GetAuthorityKeyIdentifier, applied to the subject key
            // identifier extension.
            X509Extension wExtension = argExtension[X509Extensions.SubjectKeyIdentifier.Id];

            if (wExtension != null)
            {
                DerBoolean wCritical = DerBoolean.GetInstance(wExtension.Critical);
                Asn1OctetString wExtnValue = new DerOctetString(wExtension.RawData);
                BcX509Extension wX509Extension = new BcX509Extension(wCritical, wExtnValue);

                return new EbSubjectKeyIdentifier(wX509Extension.Value.GetEncoded());
            }

            return null;
        }

        /// <summary>
        /// 指定された拡張領域から証明書のIssuerAltNameを返す。
        /// </summary>
        /// <param name="argExtension">X509拡張領域</param>
        /// <returns>IssuerAltName</returns>
        public static EbIssuerAltName GetIssuerAltName(X509ExtensionCollection argExtension)
        {
            // Same OCTET STRING wrapping, applied to the issuer alternative name extension.
            X509Extension wExtension = argExtension[X509Extensions.IssuerAlternativeName.Id];

            if (wExtension != null)
            {
                DerBoolean wCritical = DerBoolean.GetInstance(wExtension.Critical);
                Asn1OctetString wExtnValue = new DerOctetString(wExtension.RawData);
                BcX509Extension wX509Extension = new BcX509Extension(wCritical, wExtnValue);

                return new EbIssuerAltName(wX509Extension.Value.GetEncoded());
            }

            return null;
        }

        /// <summary>
        /// 指定された拡張領域から証明書のSubjectAltNameを返す。
        /// </summary>
        /// <param name="argExtension">X509拡張領域</param>
        /// <returns>SubjectAltName</returns>
        public static EbSubjectAltName GetSubjectAltName(X509ExtensionCollection argExtension)
        {
            // Same OCTET STRING wrapping, applied to the subject alternative name extension.
            X509Extension wExtension = argExtension[X509Extensions.SubjectAlternativeName.Id];

            if (wExtension != null)
            {
                DerBoolean wCritical = DerBoolean.GetInstance(wExtension.Critical);
                Asn1OctetString wExtnValue = new DerOctetString(wExtension.RawData);
                BcX509Extension wX509Extension = new BcX509Extension(wCritical, wExtnValue);

                return new EbSubjectAltName(wX509Extension.Value.GetEncoded());
            }

            return null;
        }

        /// <summary>
        /// 初期処理
        /// </summary>

        internal void Init()
        {
            // Clears the name fields to empty strings and the OU lists to null before any parsing.
            // countryName and subjectCountryName are not reset here.
            this.commonName = "";
            this.organizationName = "";
            this.organizationalUnitName = "";
            this.organizationalUnitNameList = null;
            this.subjectCorporateName = "";
            this.subjectCorporateUnitNameList = null;
            this.subjectRegisteredNumber = "";
            this.subjectCorporateAddress = "";
            this.subjectCommonName = "";
            this.subjectDirectorTitle = "";
            this.subjectRegistryOffice = "";
            // Each profile gets its own debug list, so messages from one certificate do not mix
            // with another's.
            this.debugList = new List<String>();
        }

        /// <summary>
        /// Walks the key/value pairs of the issuer name chosen by GetIssuerAltNameString, matching
        /// keys case-insensitively and using them untrimmed. The first C and first O are kept.
        /// Every OU goes into both a comma-separated string and a list. For example, "C=JP, O=Org,
        /// OU=A, OU=B" yields country JP, organization Org, unit string "OU=A, OU=B" and list [A,
        /// B].
        /// </summary>
        internal void ParseIssuerDN()
        {
            String issuerC = null;
            String issuerO = null;
            StringBuilder issuerOU = new StringBuilder();
            List<String> issuerOUList = new List<String>();
            List<List<String>> dnList = DNUtils.SplitDN(GetIssuerAltNameString(this.cert));
            foreach (List<String> entry in dnList)
            {
                String key = entry[0];
                String val = entry[1];
                if ("c".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if (issuerC == null)
                    {
                        issuerC = val;
                    }
                }
                else if ("o".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if (issuerO == null)
                    {
                        issuerO = val;
                    }
                }
                else if ("ou".Equals(key, StringComparison.OrdinalIgnoreCase))
                {
                    if (issuerOU.Length > 0)
                    {
                        issuerOU.Append(", ");
                    }
                    // The key is written as it appeared, so the unit string keeps the source's
                    // casing of OU.
                    issuerOU.Append(key).Append("=").Append(val);
                    issuerOUList.Add(val);
                }
            }

            if (issuerC != null)
            {
                this.countryName = issuerC;
            }
            // Fields are only overwritten when found, so a missing O leaves the empty string set
            // by Init.
            if (issuerO != null)
            {
                this.organizationName = issuerO;
            }
            this.organizationalUnitName = issuerOU.ToString();
            if (issuerOUList.Count > 0)
            {
                this.organizationalUnitNameList = issuerOUList;
            }
        }

        /// <summary>
        /// Issuer fields are parsed as for any certificate, but the subject's corporate data come
        /// from the regCorpInfoOid extension; only the country is read from the subject DN. An
        /// IOException raised after issuer parsing is logged and recorded in debugList. Fields set
        /// before the exception keep their values, and the rest keep their Init values.
        /// </summary>
        internal void AnalyzeMojCert()
        {
            ParseIssuerDN();
            try
            {
                bool hasRegCorpInfo = false;
                var wRegCorpInfoOctets = (byte[])null;

                // Without the extension, the corporate fields keep their empty strings from Init
                // and only the country is read below.
                if (this.cert.Extensions[regCorpInfoOid] != null)
                {
                    DerBoolean wCritical = DerBoolean.GetInstance(this.cert.Extensions[regCorpInfoOid].Critical);
                    Asn1OctetString wExtnValue = new DerOctetString(this.cert.Extensions[regCorpInfoOid].RawData);
                    BcX509Extension wX509Extension = new BcX509Extension(wCritical, wExtnValue);

                    // Uses the same OCTET STRING wrapping as the static extension getters, so the
                    // decoder below starts from the wrapped form and first takes the octet
                    // string's content.
                    wRegCorpInfoOctets = wX509Extension.Value.GetEncoded();
                    hasRegCorpInfo = true;

                }
                if (hasRegCorpInfo == true)
                {


                    EbDERDecoder wTop = new EbDERDecoder(wRegCorpInfoOctets);
                    EbDERDecoder wApp03 = new EbDERDecoder(wTop.GetOctetString());
                    // Each element of the inner sequence carries one field, identified by its tag
                    // number.
                    foreach (byte[] rawdata in wApp03.GetSequence())
                    {
                        EbDERDecoder wRawSeq = new EbDERDecoder(rawdata);

                        // The low five bits of the element's first byte give the tag number. For
                        // example, a first byte of 0xA3 gives 3, which selects subjectCommonName.
                        int wTagNo = wRawSeq.Peek() & 0x1F;
                        int wRawSeqLenth = wRawSeq.GetLength();
                        // The element's content is read using its length, then decoded again to
                        // obtain the string value.
                        EbDERDecoder wRawSeqDd = new EbDERDecoder(wRawSeq.ReadBytes(wRawSeqLenth));
                        String wData = wRawSeqDd.GetString();

                        // Tags 0 to 4 and 6 fill fields; tag 5 and any other tag are skipped. A
                        // repeated tag overwrites the earlier value.
                        switch (wTagNo)
                        {
                            case 0:
                                this.subjectCorporateName = wData;

                                break;
                            case 1:
                                this.subjectRegisteredNumber = wData;

                                break;
                            case 2:
                                this.subjectCorporateAddress = wData;

                                break;
                            case 3:
                                this.subjectCommonName = wData;

                                break;
                            case 4:
                                this.subjectDirectorTitle = wData;

                                break;
                            case 6:
                                this.subjectRegistryOffice = wData;

                                break;
                        }
                    }
                }

                String subjectC = null;

                // Only C is taken from the .NET-rendered subject name here. Keys and values are
                // trimmed, and the first C wins.
                List<List<String>> wNodeList = DNUtils.SplitDN(this.cert.Subject);


                foreach (List<String> entry in wNodeList)
                {
                    String wKey = entry[0].Trim();
                    String wVal = entry[1].Trim();

                    if ("c".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                    {
                        if (subjectC == null)
                        {
                            subjectC = wVal;
                        }
                    }
                }
                if (subjectC != null)
                {
                    this.subjectCountryName = subjectC;
                }

            }
            catch (System.IO.IOException wEx)
            {

                // The exception is not rethrown, so construction still succeeds with whatever
                // fields were parsed.
                logger.Error(wEx);
                this.debugList.Add("analyzeMojCert:IOException:" + wEx.Message);
            }
        }

        /// <summary>
        /// Default path: issuer fields first, then subject fields. The two parsers write separate
        /// fields, so their order does not change the result.
        /// </summary>
        internal void Analyze()
        {

            ParseIssuerDN();

            ParseSubjectDN();
           
        }

        /// <summary>
        /// Reads the subject name chosen by GetSubjectAltNameString, trimming keys and values and
        /// matching keys case-insensitively. The first C, CN and O win, and every OU is kept in
        /// order. For S or ST, and for L, the last occurrence wins. Other keys are ignored.
        /// </summary>
        internal void ParseSubjectDN()
        {
        string subjectC = null;
        string subjectCN = null;
        string subjectO = null;
        List<String> subjectOUList = new List<String>();
        string subjectL = "";
        string subjectState = "";

        List<List<String>> wNodeList = DNUtils.SplitDN(GetSubjectAltNameString(this.cert));

        foreach (List<String> entry in wNodeList)
            {
                String wKey = entry[0].Trim();
                String wVal = entry[1].Trim();

                if ("c".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (subjectC == null)
                    {
                        subjectC = wVal;
                    }
                }
                else if ("cn".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (subjectCN == null)
                    {
                        subjectCN = wVal;
                    }
                }
                else if ("o".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    if (subjectO == null)
                    {
                        subjectO = wVal;
                    }

                }
                else if ("ou".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    subjectOUList.Add(wVal);

                }
                else if ("s".Equals(wKey, StringComparison.OrdinalIgnoreCase) || "st".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    subjectState = wVal ;
                }
                else if ("l".Equals(wKey, StringComparison.OrdinalIgnoreCase))
                {
                    subjectL = wVal;
                }
            }

            if (subjectC != null)
            {
                this.subjectCountryName = subjectC;
            }
            if (subjectO != null)
            {
                this.subjectCorporateName = subjectO;
            }
            if (subjectOUList.Count > 0)
            {
                this.subjectCorporateUnitNameList = subjectOUList;
            }
            if (subjectCN != null)
            {
                this.subjectCommonName = subjectCN;
            }
            // State and locality start as empty strings and are only replaced by trimmed values,
            // so the address is state, a space, then locality. ST=Tokyo with L=Chiyoda gives
            // "Tokyo Chiyoda"; with neither present, the address is a single space.
            if (subjectState != null && subjectL != null)
            {
                subjectState += " " + subjectL;
                this.subjectCorporateAddress = new string(subjectState.ToCharArray());
            }
            else
            {
                subjectState += subjectL;
                this.subjectCorporateAddress = new string(subjectState.ToCharArray());
            }
        }

        /// <summary>
        /// Returns its argument unchanged, null included. Every string getter routes its value
        /// through here.
        /// </summary>
        internal String Convert(String argSource)
        {
            return argSource;
        }
    }
}

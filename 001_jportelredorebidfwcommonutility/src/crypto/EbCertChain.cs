/*
 * Collects CA certificates and orders them into a chain for issuer lookup. The certificates are
 * either parsed from a stream with BouncyCastle or added one by one. GetCertificateKind sorts each
 * certificate into a plain self-signed CA (""), a self-issued link certificate ("LINK") or a
 * subordinate CA ("SUB"). GetCertChain uses those kinds to list plain CAs newest first, with the
 * link certificate that joins each pair placed between them. Key identifiers are read through the
 * static toolProperties, which only the instance constructor assigns, so the static
 * GetCertificateKind depends on an instance having been built first.
 */
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbCertChain
    {
        /// <summary>
        /// Certificates in the order they were added; GetCertChain builds a new list from them and
        /// leaves this one unchanged.
        /// </summary>
        internal List<X509Certificate2> certList;
        internal X509CertificateParser certificateParser;
        /// <summary>
        /// Static and overwritten on every construction, so all instances and the static
        /// GetCertificateKind share the last loaded Tool properties; it stays null until the first
        /// EbCertChain is constructed.
        /// </summary>
        internal static EbMultiTrustProperties toolProperties = null;
        private static readonly String className = "EbCertChain";
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        
        internal EbCertChain()
        {
            certList = new List<X509Certificate2>();
            certificateParser = new X509CertificateParser();
            toolProperties = EbMultiTrustProperties.GetInstance(EbMultiTrustProperties.Tool);
        }

        internal EbCertChain(System.IO.Stream argInputStream): this()
        {
            // Each certificate BouncyCastle reads from the stream is converted to a .NET
            // X509Certificate2 and appended in stream order.
            foreach (var cert in certificateParser.ReadCertificates(argInputStream))
            {
                X509Certificate2 _cert = new X509Certificate2(
                    Org.BouncyCastle.Security.DotNetUtilities.ToX509Certificate((Org.BouncyCastle.X509.X509Certificate)cert)
                    );
                certList.Add(_cert);
            }
        }

        /// <summary>
        /// Both factories return the EbDefaultCertChain subclass rather than the base class.
        /// </summary>
        public static EbCertChain CreateInstance()
        {
            return new EbDefaultCertChain();
        }

        public static EbCertChain CreateInstance(System.IO.Stream argInputStream)
        {
            return new EbDefaultCertChain(argInputStream);
        }

        public void AddCert(X509Certificate2 argCertificate)
        {
            certList.Add(argCertificate);
        }

        /// <summary>
        /// 証明書チェーンのリストを追加
        /// </summary>
        /// <param name="argList"></param>
        public void AddCerts(List<X509Certificate2> argList)
        {
            foreach (var cert in argList)
            {
                AddCert(cert);
            }
        }

        /// <summary>
        /// Splits certificates by kind and keeps plain and SUB CAs in maps sorted by NotAfter,
        /// newest first. It then joins each older plain CA to the one before it through a link
        /// certificate. With argIsValidOnly, certificates outside their NotBefore/NotAfter window
        /// at the current time are skipped. Two certificates of the same kind with equal NotAfter
        /// make SortedDictionary.Add throw ArgumentException.
        /// </summary>
        public List<X509Certificate2> GetCertChain(Boolean argIsValidOnly)
        {
            Comparer<object> comparer = 
                Comparer<object>.Create(new Comparison<object>((new DateComparator()).Compare));

            IDictionary<object, X509Certificate2> normalMap = new SortedDictionary<object, X509Certificate2>(comparer);
            IDictionary<object, X509Certificate2> subMap = new SortedDictionary<object, X509Certificate2>(comparer);
            // Keyed by a new {SKI, AKI} array per link certificate; arrays compare by reference,
            // so lookups must scan the keys as GetLinkCert does, and duplicate pairs never
            // collide.
            Dictionary<String[], X509Certificate2> linkMap = new Dictionary<String[], X509Certificate2>();

            foreach (X509Certificate2 cert in certList) {

                if (argIsValidOnly)
                {
                    //期限切れ≪NotBefore,NotAfter≫の別途チェック
                    try
                    {
                        Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cert).CheckValidity();
                    }
                    catch (Org.BouncyCastle.Security.Certificates.CertificateExpiredException)
                    {
                        continue;
                    }
                    catch (Org.BouncyCastle.Security.Certificates.CertificateNotYetValidException)
                    {
                        continue;
                    }
                }

                if ("".Equals(GetCertificateKind(cert)))
                {
                    normalMap.Add(cert.NotAfter, cert);
                }
                else if ("SUB".Equals(GetCertificateKind(cert)))
                {
                    subMap.Add(cert.NotAfter, cert);
                }
                else if ("LINK".Equals(GetCertificateKind(cert)))
                {
                    linkMap.Add(
                        new string[] {
                            toolProperties.GetSubjectKeyIdentifier(cert.Extensions),
                            toolProperties.GetAuthorityKeyIdentifier(cert.Extensions)
                        }, cert);
                }
            }
            // 最新証明書から新しい順で証明書チェーン作成
            List<X509Certificate2> rtnCertList = new List<X509Certificate2>();
            // With no plain CA the SUB certificates are returned alone, newest first; when plain
            // CAs exist, SUB certificates are left out.
            if (normalMap.Count == 0)
            {
                rtnCertList.AddRange(subMap.Values);
            }
            else
            {
                var values = normalMap.Values;
                var oldSKeyIdentifier = (String)null;
                // Example: plain CAs A and B, where A has the later NotAfter, and link L whose SKI
                // is B's SKI and whose AKI is A's SKI. A is added first; for B the search finds L,
                // giving [A, L, B]. If no link matches, the loop stops and all older plain CAs are
                // dropped.
                foreach (var cert in values)
                {
                    if (oldSKeyIdentifier == null)
                    {
                        rtnCertList.Add(cert);
                    }
                    else
                    {
                        X509Certificate2 linkCert = GetLinkCert(cert, oldSKeyIdentifier, linkMap);
                        if (linkCert == null)
                        {
                            break;
                        }
                        rtnCertList.Add(linkCert);
                        rtnCertList.Add(cert);
                    }
                    oldSKeyIdentifier = toolProperties.GetSubjectKeyIdentifier(cert.Extensions);
                }
            }

            // Reached when the list was empty or every certificate was filtered out; the message
            // is logged before throwing.
            if (rtnCertList.Count == 0)
            {
                var eMsg = "CA証明書が存在しません。";
                Log("GetCertChain", eMsg);
                throw new Exception(eMsg);
            }
            return rtnCertList;
        }

        /// <summary>
        /// Applies no validity filter, so expired and not-yet-valid certificates stay in the chain.
        /// </summary>
        public List<X509Certificate2> GetCertChain()
        {
            return GetCertChain(false);
        }

        /// <summary>
        /// The base implementation always throws; only a subclass override can return an encoding.
        /// </summary>
        public virtual byte[] GetEncoded()
        {
            throw new InvalidOperationException();
        }

        #region 証明書種別判定
        /// <summary>
        /// 引数で指定した証明書が何の種別かを規定の述語に従って判定する
        /// </summary>
        /// <param name="argCertificate"></param>
        /// <returns></returns>
        public static String GetCertificateKind(X509Certificate2 argCertificate)
        {
            // Issuer and subject DNs are compared as RFC 2253 strings. A self-issued certificate
            // whose AKI is empty or equal to its own SKI is a plain CA; a self-issued one whose
            // AKI names another key is LINK; anything not self-issued is SUB.
            var cert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCertificate);

            IDictionary attrMap = X509Name.RFC2253Symbols;
            String issuerX500      = cert.IssuerDN.ToString(true, attrMap);
            String issueeIdentify = cert.SubjectDN.ToString(true, attrMap);

            if (issuerX500.Equals(issueeIdentify)) { //自己CA ＝ 自己署名
                String aKey = toolProperties.GetAuthorityKeyIdentifier(argCertificate.Extensions);
                String sKey = toolProperties.GetSubjectKeyIdentifier(argCertificate.Extensions);
                if (aKey.Equals("") || aKey.Equals(sKey))
                {
                    return ""; // 通常CA
                }
                return "LINK"; // メンテナンス中に使うリンク証明書
            }

            return "SUB";     // サブCA
        }
        #endregion

        /// <summary>
        /// 証明書拡張情報のAuthorityKeyIdentifierから自身の上位証明書を引く
        /// </summary>
        /// <param name="argExtention"></param>
        /// <returns></returns>
        public X509Certificate2 GetIssuerCert(X509ExtensionCollection argExtention)
        {
            // Returns the first certificate, in GetCertChain() order, whose SKI equals the AKI
            // from the given extensions, so a link certificate can match too. Returns null when
            // none matches, and throws when GetCertChain finds no CA.
            String authKeyIdentifier = toolProperties
                .GetAuthorityKeyIdentifier(argExtention);

            foreach (var issuer in GetCertChain()) {
                String subKeyIdentifier = toolProperties
                    .GetSubjectKeyIdentifier(issuer.Extensions);
                if (authKeyIdentifier.Equals(subKeyIdentifier))
                {
                    return issuer;
                }
            }

            return null;
        }
        
        /// <summary>
        /// argCertificateに対応するargOldSKeyIdentifierのリンク証明書を取得
        /// </summary>
        /// <param name="argCertificate"></param>
        /// <param name="argOldSKeyidentifier"></param>
        /// <param name="argLinkMap"></param>
        /// <returns></returns>
        internal X509Certificate2 GetLinkCert(X509Certificate2 argCertificate, String argOldSKeyidentifier, Dictionary<String[], X509Certificate2>argLinkMap)
        {
            // A link qualifies when its SKI is argCertificate's SKI and its AKI is
            // argOldSKeyidentifier. GetCertChain passes that argument as the SKI of the previously
            // placed, later-expiring CA. A miss is logged with issuer DN and serial number only
            // when argOldSKeyidentifier is non-null.
            var certSKey = toolProperties.GetSubjectKeyIdentifier(argCertificate.Extensions);
            foreach (var aKeyIdSKeyId in argLinkMap.Keys)
            { 
                // リンク証明書の subject key Identifier と 証明書の subject key Identifier、
                // リンク証明書の authority key Identifier と 旧証明書の subject key Identifier 比較
                if (aKeyIdSKeyId[0].Equals(certSKey) && aKeyIdSKeyId[1].Equals(argOldSKeyidentifier))
                {
                    return argLinkMap[aKeyIdSKeyId];
                }
            }
            if (argOldSKeyidentifier != null)
            {
                var cert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCertificate);
                IDictionary attrMap = X509Name.RFC2253Symbols;
                String issuerX500 = cert.IssuerDN.ToString(true, attrMap);
                Log("GetLinkCert", "CA証明書【" + issuerX500 + "," + argCertificate.GetSerialNumber() + "】に対応するリンク証明書が見つかりませんでした。");
            }
            return null;
        }
        #region プログラムログ出力
        /// <summary>
        /// Prefixes local time to the millisecond, the class name and the method, and writes at
        /// Info level.
        /// </summary>
        internal void Log(String argMethod, String argMessage)
        {
            var resultMessage = System.DateTime.Now.ToString("yyyy/MM/dd' 'HH:mm:ss.fff") + 
                " " + className + " " + argMethod + " " + argMessage;
            logger.Info(resultMessage);
        }
        #endregion
        /// <summary>
        /// Sorts DateTime keys in descending order by negating CompareTo, which is why both sorted
        /// maps yield the newest NotAfter first; any non-DateTime key throws InvalidCastException.
        /// </summary>
        public class DateComparator : IComparer
        {
            public Int32 Compare(Object argDate1, Object argDate2)
            {
                DateTime date1 = (DateTime)argDate1;
                DateTime date2 = (DateTime)argDate2;
                return date1.CompareTo(date2) * -1;
            }
        }
    }
}

/*
 * Checks the CA chain built by EbCertChain and returns the CA certificate that issued a given
 * certificate or CRL. Both public entry points reduce their input to an X509ExtensionCollection,
 * so VerifyAndGetIssuerCert can match its AuthorityKeyIdentifier against each chain entry's
 * SubjectKeyIdentifier. SetCertList, called by GetInstance, must run before any lookup, since the
 * lookup walks certList in order. While walking, the first entry can be checked as a trust anchor
 * and each later entry against its predecessor. Those checks cover DN, key identifier,
 * keyCertSign, algorithm and signature, and the ones written here throw CertificateException.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbCertChainVerifier
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        internal List<X509Certificate2> certList;
        internal EbCertificatePathProperties propertiesTool;
        internal EbAlgorithmUtils algorithmUtils;

        internal EbCertChainVerifier()
        {
            propertiesTool = EbCertificatePathProperties.GetInstance(EbCertificatePathProperties.Tool);
            algorithmUtils = new EbAlgorithmUtils();
        }
        
        public static EbCertChainVerifier GetInstance(List<X509Certificate2> argCertList)
        {
            EbCertChainVerifier verifier = new EbCertChainVerifier();
            verifier.SetCertList(argCertList);
            return verifier;
        }

        public static EbCertChainVerifier GetInstance(EbCertChain argCertChain)
        {
            // Uses GetCertChain() without validity filtering, so expired CAs remain, and it throws
            // when no CA certificate exists.
            return GetInstance(argCertChain.GetCertChain());
        }
        
        /// <summary>
        /// 自己証明書（IdentifyingKey/Certificate）もしくはCRLから検証済CA 証明書を取得
        /// </summary>
        /// <param name="argCertificate"></param>
        /// <param name="argIsSelfSigned"></param>
        /// <returns></returns>
        public X509Certificate2 GetVerifiedIssuerCert(X509Certificate2 argCertificate, Boolean argIsSelfSigned)
        {
            return VerifyAndGetIssuerCert(argCertificate.Extensions, argIsSelfSigned);
        }

        /// <summary>
        /// CRL(ccrlSign)から検証済みCA証明書を取得
        /// </summary>
        /// <param name="argCRL"></param>
        /// <param name="argIsSelfSigned"></param>
        /// <returns></returns>
        public X509Certificate2 GetVerifiedIssuerCert(X509Crl argCRL, Boolean argIsSelfSigned)
        {
            //処理用のX509ExtensionCollectionに詰め直している
            X509ExtensionCollection extensions = new X509ExtensionCollection();
            // The CRL's TBS structure is parsed with BouncyCastle so that each extension can be
            // copied by OID, raw octets and criticality into .NET form. Only the AKI is read from
            // the result afterwards.
            TbsCertificateList tbs = TbsCertificateList.GetInstance(
                    Asn1Object.FromByteArray(argCRL.GetTbsCertList())
                );
            var exOids = tbs.Extensions.ExtensionOids;
            var crlExtensions = tbs.Extensions;
            foreach (var exOids_ in exOids)
            {
                var exOid = (DerObjectIdentifier)exOids_;
                var crlEx = crlExtensions.GetExtension(exOid);
                var certEx = new System.Security.Cryptography.X509Certificates.X509Extension(exOid.ToString(), crlEx.Value.GetOctets(), crlEx.IsCritical);
                extensions.Add(certEx);
            }
            return VerifyAndGetIssuerCert(extensions, argIsSelfSigned);
        }

        /// <summary>
        /// 証明書チェーンリストを設定
        /// </summary>
        /// <param name="argCertList"></param>
        public void SetCertList(List<X509Certificate2> argCertList)
        {
            certList = argCertList;
        }

        /// <summary>
        /// 証明書チェーン作成
        /// </summary>
        /// <param name="argExtension"></param>
        /// <param name="argIsSelfSigned"></param>
        /// <returns></returns>
        internal X509Certificate2 VerifyAndGetIssuerCert(X509ExtensionCollection argExtension, Boolean argIsSelfSigned)
        {
            //証明書チェーンの中ほどの証明書チェックを行うかどうかをここでセット
            Boolean isPKIpath = true;
            // isPKIpath ends false when at least one entry is self-signed per
            // EbX509Utils.IsSelfSigned, and only then are pairwise checks done; a list with no
            // self-signed entry gets none.
            foreach (X509Certificate2 cert in certList)
            {
                if (EbX509Utils.IsSelfSigned(cert))
                {
                    isPKIpath = false;
                }
            }
            
            X509Certificate2 rtnCertificate = null;
            X509Certificate2 prevCertificate = null; // 検証元
            var isSelfSigned = argIsSelfSigned;
            // Holds the target's AuthorityKeyIdentifier, matched below against each entry's
            // SubjectKeyIdentifier.
            var skeyIdentifier = propertiesTool.GetAuthorityKeyIdentifier(argExtension);

            for (int j = 0; j < certList.Count; j++)
            {
                X509Certificate2 crntCertificate = (X509Certificate2)certList[j];
                // Only index 0 is treated as the trust anchor, and only when the caller says the
                // chain is self-signed.
                if (j == 0 & isSelfSigned)
                {
                    //信頼できる自己署名証明書の検証
                    CheckTrustCert(crntCertificate);
                }

                // Each entry is checked as issued by the one before it, so the order from
                // GetCertChain matters. Example [A, L, B]: L links to A because L's AKI is A's
                // SKI. B links to L because B's empty or self-equal AKI falls back to B's SKI,
                // which is L's SKI; B's signature is then checked against L's public key.
                if (j > 0 && ! isPKIpath)
                {
                    // 直前証明書との検証
                    CheckCertChain(prevCertificate, crntCertificate); // Verify
                }

                // The walk stops at the first matching entry that is not LINK, so later entries
                // are never checked. A LINK entry with the same SKI is passed over but still
                // becomes the predecessor. GetCertificateKind relies on EbCertChain's static
                // toolProperties, which is set only once an EbCertChain has been constructed.
                if (skeyIdentifier.Equals(propertiesTool.GetSubjectKeyIdentifier(crntCertificate.Extensions)))
                {
                    if (!EbCertChain.GetCertificateKind(crntCertificate).Equals("LINK"))
                    {
                        rtnCertificate = crntCertificate;//証明書取得成功
                        break;
                    }
                }
                prevCertificate = crntCertificate;
            }

            // Reached when no non-LINK entry matched, including when the list is empty.
            if (rtnCertificate == null)
            {
                throw new CertificateException("certificate of the same identifier is not found.");
            }

            return rtnCertificate;
        }

        /// <summary>
        /// 信頼できる自己署名証明書の検証
        /// </summary>
        /// <param name="argCurrentCert"></param>
        internal void CheckTrustCert(X509Certificate2 argCurrentCert)
        {
            // The certificate passes only if its issuer and subject DNs are equal as RFC 2253
            // strings. It must hold an RSA key, since GetRSAPublicKey gives null for other key
            // types.
            var currentCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCurrentCert);

            IDictionary attrMap = X509Name.RFC2253Symbols;
            String issuerX500 = currentCert.IssuerDN.ToString(true, attrMap);
            String issuerSubjectX500 = currentCert.SubjectDN.ToString(true, attrMap);
            
            //信頼された自己署名証明書（ConfigFileに保管されている）属性情報比較
            if (!issuerX500.Equals(issuerSubjectX500))
            {
                throw new CertificateException("trustCertificate is not selfSigned:issuerDN=" + issuerX500 + " subjectDN=" + issuerSubjectX500);
            }

            var sigAlgOid = argCurrentCert.SignatureAlgorithm.Value;
            var publicKey = argCurrentCert.GetRSAPublicKey();
            // BitArray gives eight bits per modulus byte, so a 256-byte modulus yields 2048 as the
            // key length handed to the algorithm check.
            var keyLength = new BitArray(publicKey.ExportParameters(false).Modulus);

            //署名に利用されたハッシュ/暗号方式/ビット長の組合せが有効であることの検証
            algorithmUtils.ValidateVerifyCertByOid(sigAlgOid, keyLength.Length);

            var cert = new EbX509Certificate(argCurrentCert);
            // The certificate's own public key is passed to Verify as the verifying key.
            cert.Verify(argCurrentCert.PublicKey);
        }

        
        /// <summary>
        /// 直前証明書との論理的証明チェーン作成
        /// </summary>
        /// <param name="argIssuerCert"></param>
        /// <param name="argSubjectCert"></param>
        internal void CheckCertChain(X509Certificate2 argIssuerCert, X509Certificate2 argSubjectCert)
        {
            //X509 => BouncyCastle的にはX509Certificateのアドレス
            var issuerCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argIssuerCert);
            // argIssuerCert must be the entry just before argSubjectCert. The first failing check
            // throws, in this order: subject's issuer DN equals issuer's subject DN, key
            // identifiers link, issuer has keyCertSign, the algorithm/key length pair is accepted,
            // then the signature verifies.
            var subjectCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argSubjectCert);

            IDictionary attrMap = X509Name.RFC2253Symbols;
            // 文字列比較をする
            var issuerSubjectX500 = issuerCert.SubjectDN.ToString(true, attrMap);
            var issueeX500 = subjectCert.IssuerDN.ToString(true, attrMap);
            if (!issueeX500.Equals(issuerSubjectX500))
            {
                throw new CertificateException("certificate chain failed : subjectDN=" + issueeX500 + " issuerSubjectDN=" + issuerSubjectX500);
            }

            var skeyIdentifier = propertiesTool.GetSubjectKeyIdentifier(argIssuerCert.Extensions);
            var akeyIdentifier = propertiesTool.GetAuthorityKeyIdentifier(argSubjectCert.Extensions);

            // 拡張情報に AuthorityKeyIdentifier が無い場合は、
            // 類推により SubjectKeyIdentifier で繋ぐ
            if (akeyIdentifier.Equals(""))
            {
                // A subject with no AKI is matched by its own SKI, which succeeds only when the
                // issuer has that same SKI, as a link certificate carrying the subject's key does.
                akeyIdentifier = propertiesTool.GetSubjectKeyIdentifier(argSubjectCert.Extensions);
            }

            if (!skeyIdentifier.Equals(akeyIdentifier))
            {
                throw new CertificateException("certificate KeyIdentifier chain failed : subjectDN=" + issueeX500 + " issuerSubjectDN=" + issuerSubjectX500);
            }

            // モジ証対応 KeyUsage.keyCertSign はfalse であるため判定しない。
            if ((!EbCertificateProfile.IsMojCertificate(argIssuerCert)) && (!IsKeyUsageKeyCertSign(argIssuerCert)))
            {
                // Certificates recognised by EbCertificateProfile.IsMojCertificate skip this
                // check; for all others a missing keyCertSign bit stops the chain here.
                throw new CertificateException("cert keyCertSign is false : issuerSubjectDN[" + issuerSubjectX500 + "]");
            }

            // The algorithm comes from the subject but the key length from the issuer's RSA key,
            // the key whose signature is being checked.
            var sigAlgOid = argSubjectCert.SignatureAlgorithm.Value;// sigValueにアルゴリズムが付加される
            var publicKey = argIssuerCert.GetRSAPublicKey();
            var keyLength = new BitArray(publicKey.ExportParameters(false).Modulus);

            //署名に利用されたハッシュ/暗号方式/ビット長の組合せが有効であることの検証
            algorithmUtils.ValidateVerifyCertByOid(sigAlgOid, keyLength.Length);

            var cert = new EbX509Certificate(argSubjectCert);
            cert.Verify(argIssuerCert.PublicKey);
        }

        internal Boolean IsKeyUsageKeyCertSign(X509Certificate2 argCert)
        {
            var bcert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCert);
            var criticalKeyUsageExtension = bcert.GetCriticalExtensionOids();
            if ((criticalKeyUsageExtension == null) || (criticalKeyUsageExtension.Count == 0))
            {
                return false;
            }

            var isKeyUsageExtension = argCert.Extensions["2.5.29.15"] != null;
            if (!isKeyUsageExtension)
                return false;


            var keyUsage = bcert.GetKeyUsage();
            // Index 5 of the KeyUsage bit string is keyCertSign in X.509 bit order.
            var isKeyCertSign = keyUsage[5];
            return isKeyCertSign;
        }
    }
}

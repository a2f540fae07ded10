/*
 * Tests certificate checks against CRLs, chain building, profile reading and trust-store lookups.
 * The static constructor writes the CA certificate and a CRL listing `revoked` into the temp
 * folder. It also writes the certs and crls settings, which map encoded DN keys to those files
 * under a file URI base. The files and settings are shared across tests, and the "installation"
 * collection makes xUnit run them one at a time with other tests in that collection. All
 * certificates issued here share one key pair, so they differ only in subject, issuer, extensions
 * and validity.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Security.Certificates;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;
using System.Security.Cryptography.X509Certificates;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Certificates of the test CA, its CRL and the trust store (certs.properties, crls.properties)
    /// that names them by an absolute UrlPoint.
    /// </summary>
    [Collection("installation")]
    public class CertificateTests
    {
        private static readonly X509Certificate ca = TestEnvironment.Ca;
        /// <summary>
        /// A .NET copy of the CA, used for thumbprint comparisons and for the public key passed to
        /// Verify.
        /// </summary>
        private static readonly X509Certificate2 caCert = new X509Certificate2(ca.GetEncoded());
        private static readonly AsymmetricKeyParameter caKey = TestEnvironment.CaKey.Private;
        /// <summary>
        /// A directoryName distribution point. The crls settings map this DN, written C first, to
        /// ca.crl, so a lookup by this name finds the file.
        /// </summary>
        private static readonly GeneralNames crlDirectory = new GeneralNames(new GeneralName(new X509Name("CN=CRL1,O=Test,C=JP")));
        private static readonly AsymmetricCipherKeyPair key = TestEnvironment.CardKey;
        /// <summary>
        /// `good`, `revoked` and `expired` share one CA and one distribution point. Only `revoked`
        /// is listed on the CRL written below, and `expired` ended a day ago.
        /// </summary>
        private static readonly X509Certificate good = TestPki.Issue("CN=Good,O=Test,C=JP", key, ca, caKey, crlPoint: crlDirectory);
        private static readonly X509Certificate revoked = TestPki.Issue("CN=Revoked,O=Test,C=JP", key, ca, caKey, crlPoint: crlDirectory);
        private static readonly X509Certificate expired = TestPki.Issue("CN=Expired,O=Test,C=JP", key, ca, caKey, crlPoint: crlDirectory, notAfter: DateTime.UtcNow.AddDays(-1));
        private static readonly string crlFile = Path.Combine(TestEnvironment.Temp, "ca.crl");
        /// <summary>
        /// A file: URI to the CRL, which one test hands straight to VerifyCert.
        /// </summary>
        private static readonly string crlUrl = new Uri(crlFile).AbsoluteUri;

        /// <summary>
        /// Field initializers run first, so crlFile and the certificates exist before this body
        /// writes the files. The body runs once, before the class is first used.
        /// </summary>
        static CertificateTests()
        {
            File.WriteAllBytes(Path.Combine(TestEnvironment.Temp, "ca.cer"), ca.GetEncoded());
            File.WriteAllBytes(crlFile, TestPki.Crl(ca, caKey, revoked).GetEncoded());
            // The trailing slash makes relative entries such as "ca.cer" resolve inside the temp
            // folder. Without it, URI resolution would replace the folder's last segment.
            string urlPoint = "EbMultiTrustProperties.UrlPoint=" + new Uri(TestEnvironment.Temp + "/").AbsoluteUri;
            // The key is the CA subject in RFC2253 (reversed) order, passed through EncodeDN.
            // LooksUpEntriesOfAPropertiesFile looks up this same key.
            string caKeyName = EbMultiTrustProperties.EncodeDN(ca.SubjectDN.ToString(true, X509Name.RFC2253Symbols));
            TestEnvironment.WriteSettings("certs", urlPoint, caKeyName + "=ca.cer");
            // Two keys point at one file, the CA DN and the CRL1 directory name, so the CRL can be
            // found by issuer or by distribution point name.
            TestEnvironment.WriteSettings("crls", urlPoint, caKeyName + "=ca.crl",
                EbMultiTrustProperties.EncodeDN("C=JP,O=Test,CN=CRL1") + "=ca.crl");
        }

        [Fact]
        public void ChecksACertificateAgainstACrlAddress()
        {
            // The CRL URL is given explicitly, so the settings file is not needed here.
            EbEncryptionUtils utils = new EbAppletLocalEncryptionUtils();

            Assert.True(utils.VerifyCert(good.GetEncoded(), crlUrl));
            // Assert.Throws checks the exact type. A revoked certificate must raise
            // EbEncryptionCRLException itself, not a subclass or wrapper.
            Assert.Throws<EbEncryptionCRLException>(() => utils.VerifyCert(revoked.GetEncoded(), crlUrl));
            // Validity is checked here as well: an expired certificate fails with BouncyCastle's
            // CertificateExpiredException.
            Assert.Throws<CertificateExpiredException>(() => utils.VerifyCert(expired.GetEncoded(), crlUrl));
        }

        [Fact]
        public void ChecksACertificateWithTheCrlFromSettings()
        {
            EbDefaultUsefulEncryption service = (EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance();
            // Without a URL argument, the CRL is found through the crls settings written by the
            // static constructor.
            EbEncryptionUtilsCRL utils = (EbEncryptionUtilsCRL)service.GetEncryptionUtils();

            Assert.True(utils.VerifyCert(good.GetEncoded()));
            Assert.True(service.VerifyCert(good.GetEncoded()));
            // The service level wraps the revocation failure in ComponentException and carries the
            // CRL error code, while the utils level raises its own exception.
            ComponentException e = Assert.Throws<ComponentException>(() => service.VerifyCert(revoked.GetEncoded()));
            Assert.Equal(EbEncryptionMessage.ErrorCertificateInCrl, e.GetErrorCode());
        }
    
        [Fact]
        public void FindsTheCrlByLdapUriOrIssuerAndRefusesWeakAlgorithms()
        {
            EbEncryptionUtilsCRL utils = (EbEncryptionUtilsCRL)((EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance()).GetEncryptionUtils();
            // The DN in the LDAP URI matches the CRL1 key in the crls settings.
            GeneralNames ldap = new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, "ldap://localhost:389/C=JP,O=Test,CN=CRL1?certificateRevocationList"));
            GeneralNames http = new GeneralNames(new GeneralName(GeneralName.UniformResourceIdentifier, "http://localhost/ca.crl"));

            Assert.True(utils.VerifyCert(TestPki.Issue("CN=Ldap,O=Test,C=JP", key, ca, caKey, crlPoint: ldap).GetEncoded()));
            // A certificate with an http distribution point, and one with none at all, are both
            // expected to pass.
            Assert.True(utils.VerifyCert(TestPki.Issue("CN=Http,O=Test,C=JP", key, ca, caKey, crlPoint: http).GetEncoded()));
            Assert.True(utils.VerifyCert(TestPki.Issue("CN=NoPoint,O=Test,C=JP", key, ca, caKey).GetEncoded()));

            byte[] weak = TestPki.Issue("CN=Weak,O=Test,C=JP", key, ca, caKey, crlPoint: crlDirectory, algorithm: "SHA1withRSA").GetEncoded();
            // The exact type is required, so the EbAlgorithm… and EbKeyLength… subclasses of
            // NoSuchAlgorithmException would not satisfy this assertion.
            Assert.Throws<Org.BouncyCastle.Security.NoSuchAlgorithmException>(() => utils.VerifyCert(weak));
        }

        [Fact]
        public void ChecksTheSignerOfAnXmlSignature()
        {
            EbDefaultUsefulEncryption service = (EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance();
            // The PIN is set before GetCryptoMessageSyntax and InitSign, the same order the
            // example program uses.
            service.SetPin(TestEnvironment.Pin);
            EbCryptoMessageSyntax syntax = service.GetCryptoMessageSyntax();
            syntax.InitSign(System.Text.Encoding.UTF8.GetBytes("<bid>1000</bid>"));
            byte[] signed = syntax.GetSignedData();

            // Verification uses the certificate the service reads from the card, so the signing
            // key and this certificate must match.
            Assert.True(syntax.VerifySignedData(signed, service.GetCertificate(), true));
        }

        [Fact]
        public void ChecksAgainstTheDefaultCrl()
        {
            string home = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile);
            string centerCrl = Path.Combine(home, "CenterCA.crl");
            // Overwrite is on, so a file left by an earlier run does not make Copy fail.
            File.Copy(crlFile, centerCrl, true);
            try
            {
                EbAbstractEncryptionUtils utils = new EbAppletLocalEncryptionUtils();
                // No CRL address is given, so this check relies on CenterCA.crl in the user's home
                // folder.
                Assert.True(utils.VerifyCert(good.GetEncoded()));
                Assert.Throws<EbEncryptionCRLException>(() => utils.VerifyCert(revoked.GetEncoded()));
            }
            finally
            {
                // The CRL is deleted even when an assertion fails, so other tests never see it.
                File.Delete(centerCrl);
            }
        }
    
        [Fact]
        public void BuildsAndChecksACaChain()
        {
            X509Certificate2 goodCert = new X509Certificate2(good.GetEncoded());
            // The chain is read from the DER of a single CA certificate, giving exactly one
            // element.
            EbCertChain chain = EbCertChain.CreateInstance(new MemoryStream(ca.GetEncoded()));

            Assert.Single(chain.GetCertChain());
            // The issuer is found from `good`'s extensions, which carry the CA's key identifier.
            Assert.Equal(caCert.Thumbprint, chain.GetIssuerCert(goodCert.Extensions).Thumbprint);
            byte[] pkcs7 = chain.GetEncoded();
            // GetEncoded returns bytes that CreateInstance reads back into the same
            // one-certificate chain.
            Assert.Equal(caCert.Thumbprint, EbCertChain.CreateInstance(new MemoryStream(pkcs7)).GetCertChain()[0].Thumbprint);

            Assert.Equal(caCert.Thumbprint, EbCertChainVerifier.GetInstance(chain).GetVerifiedIssuerCert(goodCert, true).Thumbprint);
            // `stranger` comes from a separate CA built with the card key, so neither its issuer
            // name nor its signature matches the chain's CA.
            X509Certificate stranger = TestPki.Issue("CN=Other,O=Test,C=JP", key, TestPki.Issue("CN=Other CA,O=Test,C=JP", key, null, null, ca: true), key.Private);
            Assert.ThrowsAny<Exception>(() => EbCertChainVerifier.GetInstance(chain).GetVerifiedIssuerCert(new X509Certificate2(stranger.GetEncoded()), true));
        }

        [Fact]
        public void ReadsTheFieldsOfACertificate()
        {
            X509Certificate2 cert = new X509Certificate2(good.GetEncoded());
            EbCertificateProfile profile = EbCertificateProfile.GetInstance(cert);

            // The authority key identifier of `good` must equal the subject key identifier
            // computed from the CA public key.
            Assert.Equal(new SubjectKeyIdentifierStructure(ca.GetPublicKey()).GetKeyIdentifier(), profile.GetAuthorityKeyIdentifier().GetKeyIdentifier());
            Assert.Equal(new SubjectKeyIdentifierStructure(key.Public).GetKeyIdentifier(), profile.GetSubjectKeyIdentifier().GetKeyIdentifier());
            Assert.Equal("JP", profile.GetSubjectCountryName());
            Assert.Equal("Good", profile.GetSubjectCommonName());
            // `good` has no SubjectAltName, so the profile returns null rather than an empty
            // wrapper.
            Assert.Null(profile.GetSubjectAltName());
            GeneralNames altName = new GeneralNames(new GeneralName(new X509Name("CN=Alt Name,O=Alt,C=JP")));
            X509Certificate2 holder = new X509Certificate2(TestPki.Issue("CN=Holder,O=Test,C=JP", key, ca, caKey, more: generator =>
            {
                generator.AddExtension(X509Extensions.SubjectAlternativeName, false, altName);
                generator.AddExtension(X509Extensions.ExtendedKeyUsage, false, new ExtendedKeyUsage(KeyPurposeID.IdKPClientAuth));
            }).GetEncoded());
            EbCertificateProfile alt = EbCertificateProfile.GetInstance(holder);
            Assert.Single(alt.GetSubjectAltName().GetGeneralNames().GetDirectoryName());
            // The common name and corporate name come from the alternative name ("Alt Name",
            // "Alt"), not from the subject "Holder".
            Assert.Equal("Alt Name", alt.GetSubjectCommonName());
            Assert.Equal("Alt", alt.GetSubjectCorporateName());

            EbX509Certificate x509 = new EbX509Certificate(cert);
            x509.CheckValidity();
            x509.Verify(caCert.PublicKey);
            // With no ExtendedKeyUsage extension, both the raw value and the parsed list are null.
            Assert.Null(x509.GetExtensionValue(X509Extensions.ExtendedKeyUsage.Id));
            Assert.Null(x509.GetExtendedKeyUsage());
            Assert.Equal(new[] { KeyPurposeID.IdKPClientAuth.Id }, new EbX509Certificate(holder).GetExtendedKeyUsage());
            Assert.True(EbX509Utils.IsSelfSigned(caCert));
            Assert.False(EbX509Utils.IsSelfSigned(cert));

            EbX509CRL crl = new EbX509CRL(File.ReadAllBytes(crlFile));
            // The CRL's thisUpdate to nextUpdate window must include the current time.
            Assert.InRange(DateTime.UtcNow, crl.GetThisUpdate(), crl.GetNextUpdate());
            // This issuer string lists C first, the reverse of the RFC2253 form used for settings
            // keys.
            Assert.Equal("C=JP,O=Test,CN=Test CA", crl.GetIssuerDN().ToString());
            Assert.True(crl.GetNonCriticalExtensionOIDs().Contains(X509Extensions.CrlNumber.Id));
            Assert.True(crl.IsRevoked(new X509Certificate2(revoked.GetEncoded())));
            Assert.False(crl.IsRevoked(cert));
            crl.Verify(caCert.PublicKey);
            // Verifying with an end-entity key must fail; ThrowsAny accepts any exception type.
            Assert.ThrowsAny<Exception>(() => crl.Verify(cert.PublicKey));

            ComponentException failure = Assert.Throws<ComponentException>(() =>
                ((EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance()).VerifyCert(revoked.GetEncoded()));
            // The message pairs the Japanese description with the error code in parentheses.
            Assert.Equal("証明書失効リストに証明書が登録されています。(1014)", jp.or.telredor.ebidfw.common.utility.VerifyCertResult.CreateThrowableMessage(failure));
        }
    
        [Fact]
        public void ReadsTheRegistrationExtensionOfACorporateCertificate()
        {
            // The registrar DN goes through .NET's X500DistinguishedName encoding and back to a
            // BouncyCastle string, so the issuer carries that exact encoding.
            string registrar = X509Name.GetInstance(Asn1Object.FromByteArray(new X500DistinguishedName(
                "CN=Registrar of Tokyo Legal Affairs Bureau, OU=Ministry of Justice, O=Japanese Government, C=JP").RawData)).ToString();
            X509Certificate registrarCa = TestPki.Issue(registrar, key, null, null, ca: true);
            // Tagged fields [0], [1] and [3] hold the corporate name, registered number and common
            // name that the profile assertions below expect.
            DerSequence registration = new DerSequence(new DerTaggedObject(0, new DerUtf8String("株式会社テスト")),
                new DerTaggedObject(1, new DerPrintableString("0100-01-000001")), new DerTaggedObject(3, new DerUtf8String("入札 太郎")));
            X509Certificate2 cert = new X509Certificate2(TestPki.Issue("CN=Taro,C=JP", key, registrarCa, key.Private,
                more: generator => generator.AddExtension("1.2.392.100300.1.1.3", false, registration)).GetEncoded());
            EbCertificateProfile profile = EbCertificateProfile.GetInstance(cert);

            Assert.True(profile.IsMojCertificate());
            Assert.Equal("株式会社テスト", profile.GetSubjectCorporateName());
            Assert.Equal("0100-01-000001", profile.GetSubjectRegisteredNumber());
            Assert.Equal("入札 太郎", profile.GetSubjectCommonName());
            Assert.Equal("JP", profile.GetSubjectCountryName());
            // The organization name comes from the registrar issuer's O attribute, not from the
            // subject.
            Assert.Equal("Japanese Government", profile.GetOrganizationName());
            // A fully recognized certificate leaves the debug list empty.
            Assert.Empty(profile.GetDebugList());
        }

        [Fact]
        public void LooksUpEntriesOfAPropertiesFile()
        {
            EbCertificatePathProperties certs = EbCertificatePathProperties.GetInstance(EbCertificatePathProperties.Certs);
            string key = EbMultiTrustProperties.EncodeDN(ca.SubjectDN.ToString(true, X509Name.RFC2253Symbols));

            Assert.Equal("ca.cer", certs.Get(key, null));
            // An unknown key returns the supplied default, null here.
            Assert.Null(certs.Get("MISSING", null));
        }

        [Fact]
        public void LooksUpCaCertificatesAndCrlsInMemory()
        {
            // The CA renews its key: a new self-signed certificate and a link certificate signed by the old key.
            X509Certificate2 newCa = new X509Certificate2(TestPki.Issue("CN=Test CA,O=Test,C=JP", key, null, null, ca: true).GetEncoded());
            X509Certificate2 link = new X509Certificate2(TestPki.Issue("CN=Test CA,O=Test,C=JP", key, ca, caKey, ca: true).GetEncoded());
            X509Certificate2 child = new X509Certificate2(TestPki.Issue("CN=Child,O=Test,C=JP", key, ca, caKey).GetEncoded());
            X509Certificate2 newChild = new X509Certificate2(TestPki.Issue("CN=New Child,O=Test,C=JP", key, DotNetUtilities.FromX509Certificate(newCa), key.Private).GetEncoded());
            X509Crl crl = TestPki.Crl(ca, caKey);
            EbCertificatePathProperties tool = EbCertificatePathProperties.GetInstance(EbCertificatePathProperties.Tool);
            // The tool instance turns the objects into property entries, so the stores work in
            // memory without reading any files.
            EbCertificatePathProperties certs = EbCertificatePathProperties.GetInstance(EbCertificatePathProperties.Certs,
                tool.CreateProperties(Entries(tool.GetObject(new List<object> { caCert, newCa, link }))));
            EbCertificatePathProperties crls = EbCertificatePathProperties.GetInstance(EbCertificatePathProperties.Crls,
                tool.CreateProperties(Entries(tool.GetObject(new List<object> { crl }))));
            string caDN = ca.SubjectDN.ToString(true, X509Name.RFC2253Symbols);

            // Assert.Same proves the lookups return the very objects supplied, not copies.
            Assert.Same(caCert, certs.LoadCert(certs.GetUri(child)));
            Assert.Same(newCa, Assert.Single(certs.GetForwardCertificate(caDN, newChild.Extensions, "")));
            Assert.Same(link, Assert.Single(certs.GetReverseCertificate(caDN, caCert.Extensions, EbCertificatePathProperties.Link)));
            // Only the link signed with the old key counts as NewWithOld; the OldWithNew query
            // below finds none.
            Assert.Same(link, Assert.Single(certs.GetForwardLinkCerts(caDN, newChild.Extensions, EbCertificatePathProperties.LinkNewWithOld)));
            Assert.Empty(certs.GetForwardLinkCerts(caDN, newChild.Extensions, EbCertificatePathProperties.LinkOldWithNew));
            Assert.Same(crl, crls.LoadCRL(crls.GetUri(child)));
            Assert.Same(crl, Assert.Single(crls.GetCurrentCRL(caDN, caCert.Extensions, "")));
            Assert.Same(crl, Assert.Single(crls.GetForwardCRL(caDN, null, "")));
            // No CRL is registered under the CA DN's URI, so LoadCRL returns null.
            Assert.Null(crls.LoadCRL(crls.GetUri(caDN)));
        }

        /// <summary>
        /// Turns the tool's entries into an enumerator of DictionaryEntry values over a Hashtable.
        /// Hashtable enumeration order is not defined, so callers must not rely on order.
        /// </summary>
        private static IEnumerator Entries(ICollection<Dictionary<string, object>> items)
        {
            Hashtable table = new Hashtable();
            foreach (Dictionary<string, object> item in items)
            {
                // Using the current count as the key gives unique keys 0, 1, 2 and so on, so Add
                // never meets a duplicate.
                table.Add(table.Count, item);
            }
            return table.GetEnumerator();
        }
    }
}

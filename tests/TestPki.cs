/*
 * Builds the RSA keys, X.509 certificates, CRLs and PKCS#12 files the tests need at run time, with
 * one shared random source and one counter for serial and CRL numbers. Issue makes a self-signed
 * certificate when no issuer is given, otherwise one signed by the issuer key and linked to it by
 * key identifiers; Crl and WritePkcs12 take certificates made by Issue.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace Security.Tests
{
    /// <summary>Makes the test keys, certificates, CRLs and PKCS#12 files at run time.</summary>
    internal static class TestPki
    {
        private static readonly SecureRandom random = new SecureRandom();
        /// <summary>
        /// Starts at the current tick count and grows by one for every certificate and CRL, so
        /// serial and CRL numbers differ within a run.
        /// </summary>
        private static long serial = DateTime.UtcNow.Ticks;

        internal static AsymmetricCipherKeyPair NewKey(int bits = 2048)
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(random, bits));
            return generator.GenerateKeyPair();
        }

        /// <summary>A certificate for <paramref name="subjectKey"/>, self-signed when <paramref name="issuer"/> is null.</summary>
        internal static X509Certificate Issue(string subject, AsymmetricCipherKeyPair subjectKey, X509Certificate issuer, AsymmetricKeyParameter issuerKey,
            bool ca = false, GeneralNames crlPoint = null, DateTime? notAfter = null, string algorithm = "SHA256withRSA", Action<X509V3CertificateGenerator> more = null)
        {
            X509V3CertificateGenerator generator = new X509V3CertificateGenerator();
            generator.SetSerialNumber(BigInteger.ValueOf(serial++));
            generator.SetSubjectDN(new X509Name(subject));
            // With no issuer the subject DN is also the issuer DN, and the subject's own private
            // key signs it below.
            generator.SetIssuerDN(issuer == null ? new X509Name(subject) : issuer.SubjectDN);
            // Not-before is set two days back so the certificate is already valid when used;
            // not-after defaults to one year ahead.
            generator.SetNotBefore(DateTime.UtcNow.AddDays(-2));
            generator.SetNotAfter(notAfter ?? DateTime.UtcNow.AddYears(1));
            generator.SetPublicKey(subjectKey.Public);
            generator.AddExtension(X509Extensions.SubjectKeyIdentifier, false, new SubjectKeyIdentifierStructure(subjectKey.Public));
            if (issuer != null)
            {
                // The authority key identifier taken from the issuer certificate ties the new
                // certificate to its issuer's subject key identifier.
                generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(issuer));
            }
            if (ca)
            {
                // Both CA extensions are marked critical, and BasicConstraints(true) makes the
                // subject a CA.
                generator.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(true));
                generator.AddExtension(X509Extensions.KeyUsage, true, new KeyUsage(KeyUsage.KeyCertSign | KeyUsage.CrlSign | KeyUsage.DigitalSignature));
            }
            if (crlPoint != null)
            {
                DistributionPoint point = new DistributionPoint(new DistributionPointName(crlPoint), null, null);
                generator.AddExtension(X509Extensions.CrlDistributionPoints, false, new CrlDistPoint(new[] { point }));
            }
            // The callback runs after the standard extensions, so it can add any others before
            // signing.
            more?.Invoke(generator);
            return generator.Generate(new Asn1SignatureFactory(algorithm, issuerKey ?? subjectKey.Private, random));
        }

        /// <summary>A CRL of <paramref name="ca"/> that revokes the given certificates.</summary>
        internal static X509Crl Crl(X509Certificate ca, AsymmetricKeyParameter caKey, params X509Certificate[] revoked)
        {
            X509V2CrlGenerator generator = new X509V2CrlGenerator();
            generator.SetIssuerDN(ca.SubjectDN);
            // This update a day back and next update a week ahead keep the CRL current through the
            // test run.
            generator.SetThisUpdate(DateTime.UtcNow.AddDays(-1));
            generator.SetNextUpdate(DateTime.UtcNow.AddDays(7));
            foreach (X509Certificate cert in revoked)
            {
                // Each revoked certificate is listed by its serial number, revoked an hour ago
                // with reason key compromise.
                generator.AddCrlEntry(cert.SerialNumber, DateTime.UtcNow.AddHours(-1), CrlReason.KeyCompromise);
            }
            generator.AddExtension(X509Extensions.AuthorityKeyIdentifier, false, new AuthorityKeyIdentifierStructure(ca));
            generator.AddExtension(X509Extensions.CrlNumber, false, new CrlNumber(BigInteger.ValueOf(serial++)));
            return generator.Generate(new Asn1SignatureFactory("SHA256withRSA", caKey, random));
        }

        internal static void WritePkcs12(string path, X509Certificate cert, AsymmetricKeyParameter key, string pin)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            X509CertificateEntry entry = new X509CertificateEntry(cert);
            // The key goes in under the alias card with a one-certificate chain, and the PIN
            // becomes the store password.
            store.SetKeyEntry("card", new AsymmetricKeyEntry(key), new[] { entry });
            using (FileStream stream = File.Create(path))
            {
                store.Save(stream, pin.ToCharArray(), random);
            }
        }
    }
}

/*
 * Tests the encryption service that the factory builds from the ebid.properties written by
 * TestEnvironment: the components it wires in, signing and verifying with the card under a PIN,
 * digests chosen by default, by URI or from a stream or file, symmetric round trips and RSA key
 * wrapping. The constructor asks the factory for the service before every test, and the shared
 * collection fixture puts the settings and PKCS#12 file in place before the first call.
 */
using System;
using System.IO;
using System.Text;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// Joining the installation collection makes xUnit create the Installation fixture first and
    /// keeps these tests from running in parallel with the other classes that use the same files.
    /// </summary>
    [Collection("installation")]
    public class CryptoServiceTests
    {
        private static readonly byte[] data = Encoding.UTF8.GetBytes("入札データ");
        private readonly EbDefaultUsefulEncryption service;

        public CryptoServiceTests()
        {
            // xUnit builds a new instance for each test, so this runs per test; the cast throws
            // InvalidCastException if the factory returns another type.
            service = (EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance();
        }

        [Fact]
        public void FactoryBuildsTheServiceFromSettings()
        {
            Assert.IsType<EbEncryptionUtilsCRL>(service.GetEncryptionUtils());
            Assert.IsType<EbXMLDomCryptoMessageSyntax>(service.GetCryptoMessageSyntax());
            Assert.Equal(1, service.GetEncryptionUtils().GetVersion());

            // A kit class name that cannot be found must surface as a ComponentException whose
            // message names the class.
            ComponentException e = Assert.Throws<ComponentException>(() => EbUsefulEncryptionFactory.GetInstance("jp.or.telredor.ebidfw.common.utility.crypto.NoSuchKit", "A|B"));
            Assert.Contains("NoSuchKit", e.Message);
        }

        [Fact]
        public void SignsWithTheCardAndVerifies()
        {
            // SetPin itself does not throw, and the certificate read afterwards must be the card's
            // DER bytes unchanged.
            service.SetPin(TestEnvironment.Pin);
            byte[] cert = service.GetCertificate();
            Assert.Equal(TestEnvironment.Card.GetEncoded(), cert);

            byte[] signature = service.Sign(data);
            EbEncryptionUtils utils = service.GetEncryptionUtils();
            Assert.True(utils.Verify(data, signature, "SHA256withRSA", cert));
            Assert.False(utils.Verify(Encoding.UTF8.GetBytes("改ざん"), signature, "SHA256withRSA", cert));
            Assert.True(service.Verify(data, signature, cert));
            Assert.False(service.Verify(Encoding.UTF8.GetBytes("改ざん"), signature, cert));
        }

        [Fact]
        public void WrongPinEndsInLoginFailure()
        {
            // The bad PIN is accepted here, so the failure first shows up when Sign needs the card
            // key.
            service.SetPin("0000");
            ComponentException e = Assert.Throws<ComponentException>(() => service.Sign(data));
            Assert.IsType<EbEncryptionLoginFailedException>(e.InnerException);
            Assert.Equal(EbEncryptionMessage.ErrorLoginFailed, e.GetErrorCode());
        }

        [Fact]
        public void DigestsFromTheTable()
        {
            // With no algorithm argument SHA-256 is used, and matching the .NET SHA256 output
            // shows the digest is the plain hash of the bytes.
            EbMessageDigest digest = service.GetDigest2(data);
            Assert.Equal("SHA-256", digest.GetAlgorithmDefine().GetAlgorithm());
            Assert.Equal(System.Security.Cryptography.SHA256.Create().ComputeHash(data), digest.GetDigest());

            EbMessageDigest sha1 = service.GetDigest2(data, "http://www.w3.org/2000/09/xmldsig#sha1");
            Assert.Equal(System.Security.Cryptography.SHA1.Create().ComputeHash(data), sha1.GetDigest());
            Assert.Throws<ComponentException>(() => service.GetDigest2(data, "urn:unknown"));

            EbMessageDigest hash = EbMessageDigestUtils.CreateHash(new MemoryStream(data));
            Assert.Equal(digest.GetDigest(), hash.GetDigest());
            string file = Path.Combine(TestEnvironment.Temp, "digest.bin");
            File.WriteAllBytes(file, data);
            Assert.Equal(digest.GetDigest(), EbMessageDigestUtils.CreateHash(file).GetDigest());

            // Verify takes the algorithm as the XML string of its definition and must reject the
            // stored digest against different bytes.
            string xmlString = hash.GetAlgorithmDefine().GetXmlString();
            Assert.True(EbMessageDigestUtils.Verify(new MemoryStream(data), hash.GetDigest(), xmlString));
            Assert.True(EbMessageDigestUtils.Verify(file, hash.GetDigest(), xmlString));
            Assert.False(EbMessageDigestUtils.Verify(new MemoryStream(Encoding.UTF8.GetBytes("改ざん")), hash.GetDigest(), xmlString));
        }

        [Fact]
        public void CommonKeyEncryptionRoundTrips()
        {
            EbEncryptionUtils utils = service.GetEncryptionUtils();
            // Key lengths are in bytes: 128 bits of AES gives 16, and DES-EDE3 with no size gives
            // 24, three 8-byte DES keys.
            byte[] aes = utils.GetSymmetricKey("AES", 128);
            byte[] desEde3 = utils.GetSymmetricKey("DES-EDE3");
            Assert.Equal(16, aes.Length);
            Assert.Equal(24, desEde3.Length);

            byte[] iv = new byte[16];
            Assert.Equal(data, utils.Decrypt(utils.Encrypt(data, aes, iv, "AES"), aes, iv, "AES"));
            Assert.Equal(data, utils.Decrypt(utils.Encrypt(data, desEde3, "DES-EDE3"), desEde3, "DES-EDE3"));
            // An unsupported name lets the Bouncy Castle NoSuchAlgorithmException through
            // unwrapped.
            Assert.Throws<Org.BouncyCastle.Security.NoSuchAlgorithmException>(() => utils.Encrypt(data, aes, "Blowfish"));

            // Two calls on the same input differ because the output starts with a 16-byte IV
            // followed by the ciphertext, so the IV is split off and handed to the low-level
            // Decrypt.
            byte[] encrypted = service.Encrypt(data, aes, "AES");
            Assert.NotEqual(encrypted, service.Encrypt(data, aes, "AES"));
            byte[] cipher = new byte[encrypted.Length - 16];
            Array.Copy(encrypted, 16, cipher, 0, cipher.Length);
            Array.Copy(encrypted, 0, iv, 0, 16);
            Assert.Equal(data, utils.Decrypt(cipher, aes, iv, "AES"));
        }

        [Fact]
        public void CommonKeyComesBackFromRsa()
        {
            EbEncryptionUtils utils = service.GetEncryptionUtils();
            byte[] key = utils.GetSymmetricKey("AES", 128);
            // The public key goes in as RSAPublicKey DER to wrap and the private key as
            // RSAPrivateKey DER to unwrap.
            byte[] wrapped = utils.Encrypt(key, TestEnvironment.CardKeyDer(false), "RSA");
            Assert.Equal(key, utils.Decrypt(wrapped, TestEnvironment.CardKeyDer(true), "RSA"));
        }
    }
}

using System;
using System.IO;
using System.Text;
using jp.or.telredor.ebidfw.common.utility.crypto;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.X509;
using Xunit;

namespace Security.Tests
{
    /// <summary>
    /// The installation the tests run in: a test CA, the card (a PKCS#12 file for the card stand-in)
    /// and ebid.properties next to the library DLL, written once before the library reads its settings,
    /// and removed when the tests are done.
    /// </summary>
    internal static class TestEnvironment
    {
        internal const string Pin = "1234";
        internal const string JapaneseValue = "電子入札システム";
        internal static readonly string LibraryDir = Path.GetDirectoryName(typeof(EbAlgorithmUtils).Assembly.Location);
        internal static readonly string Temp = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "security-tests-" + Guid.NewGuid().ToString("N"))).FullName;
        internal static readonly AsymmetricCipherKeyPair CaKey = TestPki.NewKey();
        internal static readonly X509Certificate Ca = TestPki.Issue("CN=Test CA,O=Test,C=JP", CaKey, null, null, ca: true);
        internal static readonly AsymmetricCipherKeyPair CardKey = TestPki.NewKey();
        internal static readonly X509Certificate Card = TestPki.Issue("CN=Card Holder,O=Test,C=JP", CardKey, Ca, CaKey.Private);

        static TestEnvironment()
        {
            string card = Path.Combine(Temp, "card.p12");
            TestPki.WritePkcs12(card, Card, CardKey.Private, Pin);
            WriteSettings("ebid",
                "# test installation",
                "EbUsefulEncryptionFactory.UsefulEncryptionKitClassName=jp.or.telredor.ebidfw.common.utility.crypto.EbDefaultUsefulEncryptionKitCRL",
                "EbUsefulEncryptionFactory.EncryptionUtilsClassName=jp.or.telredor.ebidfw.common.utility.crypto.EbDefaultEncryptionUtils|" + Path.Combine(LibraryDir, "EbDefaultEncryptionUtils.dll"),
                "EbDefaultEncryptionUtils.Pkcs12File=" + card,
                "Test.Japanese=" + JapaneseValue);
        }

        /// <summary>Makes sure the installation is in place (runs the static constructor).</summary>
        internal static void Ensure()
        {
        }

        /// <summary>Removes the installation.</summary>
        internal static void Remove()
        {
            foreach (string name in new[] { "ebid", "certs", "crls" })
            {
                File.Delete(Path.Combine(LibraryDir, name + ".properties"));
            }
            Directory.Delete(Temp, true);
        }

        /// <summary>Writes a settings file (Shift_JIS) next to the library DLL.</summary>
        internal static void WriteSettings(string baseName, params string[] lines)
        {
            File.WriteAllLines(Path.Combine(LibraryDir, baseName + ".properties"), lines, Encoding.GetEncoding("shift_jis"));
        }

        /// <summary>The card key as the library takes it: RSAPublicKey and RSAPrivateKey DER.</summary>
        internal static byte[] CardKeyDer(bool privateKey)
        {
            RsaPrivateCrtKeyParameters key = (RsaPrivateCrtKeyParameters)CardKey.Private;
            return privateKey
                ? new RsaPrivateKeyStructure(key.Modulus, key.PublicExponent, key.Exponent, key.P, key.Q, key.DP, key.DQ, key.QInv).GetDerEncoded()
                : new RsaPublicKeyStructure(key.Modulus, key.PublicExponent).GetDerEncoded();
        }
    }

    /// <summary>The installation shared by every test class, removed after the last test.</summary>
    public sealed class Installation : IDisposable
    {
        public Installation()
        {
            TestEnvironment.Ensure();
        }

        public void Dispose()
        {
            TestEnvironment.Remove();
        }
    }

    [CollectionDefinition("installation")]
    public class InstallationCollection : ICollectionFixture<Installation>
    {
    }
}

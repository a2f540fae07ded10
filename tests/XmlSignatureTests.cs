/*
 * xUnit tests that drive the crypto message syntax from the encryption factory through XML
 * signing, verification, tamper and wrong-signer rejection, second signatures, signed attachments,
 * signing with a locally generated key pair, and encryption to a recipient. The constructor builds
 * the service, sets the PIN and takes the syntax object, which the tests then use in pairs of
 * calls: InitSign or InitEncrypt first, then a Get call that produces the output. The
 * "installation" collection keeps these tests from running in parallel with other tests in that
 * collection.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.crypto;
using Xunit;

namespace Security.Tests
{
    [Collection("installation")]
    public class XmlSignatureTests
    {
        private const string document = "<bid><item no=\"1\">入札金額 1000</item></bid>";
        private readonly EbDefaultUsefulEncryption service;
        private readonly EbCryptoMessageSyntax syntax;
        /// <summary>
        /// DER bytes of the card certificate, passed as the expected signer to every
        /// VerifySignedData call.
        /// </summary>
        private readonly byte[] cert = TestEnvironment.Card.GetEncoded();

        public XmlSignatureTests()
        {
            service = (EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance();
            // The PIN is set before the syntax object is taken from the service.
            service.SetPin(TestEnvironment.Pin);
            syntax = service.GetCryptoMessageSyntax();
        }

        /// <summary>
        /// Signs the UTF-8 bytes of the XML; the syntax keeps the input from InitSign until
        /// GetSignedData builds the signed document.
        /// </summary>
        private byte[] Sign(string xml)
        {
            syntax.InitSign(Encoding.UTF8.GetBytes(xml));
            return syntax.GetSignedData();
        }

        private static string Text(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        [Fact]
        public void SignsAnXmlDocumentAndVerifies()
        {
            byte[] signed = Sign(document);
            Assert.Contains("<SignedDocument", Text(signed));

            Assert.True(syntax.VerifySignedData(signed, cert, false));
            // RestoreSignedData returns the content of the data last verified, so it must come
            // after VerifySignedData.
            Assert.Contains("入札金額 1000", Text(syntax.RestoreSignedData()));

            // Changing the bid amount from 1000 to 9000 alters signed content, so verification
            // fails and there is nothing to restore.
            byte[] changed = Encoding.UTF8.GetBytes(Text(signed).Replace("1000", "9000"));
            Assert.False(syntax.VerifySignedData(changed, cert, false));
            Assert.Null(syntax.RestoreSignedData());

            // the content of a CDATA section is signed as text
            byte[] cdata = Sign("<Bid><Price><![CDATA[1000]]></Price></Bid>");
            Assert.True(syntax.VerifySignedData(cdata, cert, false));
            changed = Encoding.UTF8.GetBytes(Text(cdata).Replace("<![CDATA[1000]]>", "<![CDATA[9999]]>"));
            Assert.False(syntax.VerifySignedData(changed, cert, false));
        }

        [Fact]
        public void SignsWithTheDefaultNamespace()
        {
            // The flag is turned back off right after signing, so later calls on the syntax use
            // the plain form; verification needs no flag.
            syntax.SetUseDefaultNamespace(true);
            byte[] signed = Sign(document);
            syntax.SetUseDefaultNamespace(false);

            Assert.True(syntax.VerifySignedData(signed, cert, false));
            Assert.Contains("入札金額 1000", Text(syntax.RestoreSignedData()));
        }

        [Fact]
        public void RejectsATamperedSignatureValueAndAnotherSigner()
        {
            string signed = Text(Sign(document));
            int start = signed.IndexOf("<SignatureValue", StringComparison.Ordinal);
            // Moves from the opening tag to the first character of the Base64 signature value.
            start = signed.IndexOf('>', start) + 1;
            char first = signed[start];
            // Swaps only that character, A to B or anything else to A, so the value keeps its
            // length but no longer matches.
            string tampered = signed.Substring(0, start) + (first == 'A' ? 'B' : 'A') + signed.Substring(start + 1);
            Assert.False(syntax.VerifySignedData(Encoding.UTF8.GetBytes(tampered), cert, false));

            // a signature made by another key under the card's certificate
            var otherKey = TestPki.NewKey();
            // Issued by the same CA with a holder name like the card's, so only the key differs.
            var other = TestPki.Issue("CN=Card Holder,O=Test,C=JP", otherKey, TestEnvironment.Ca, TestEnvironment.CaKey.Private);
            // Puts the other certificate where the card certificate's Base64 appears; checking
            // against cert must still reject it.
            string forged = signed.Replace(Convert.ToBase64String(cert), Convert.ToBase64String(other.GetEncoded()));
            Assert.False(syntax.VerifySignedData(Encoding.UTF8.GetBytes(forged), cert, false));
        }

        [Fact]
        public void AddsASecondSignature()
        {
            byte[] signed = Sign(document);
            // The already signed document becomes the input, and GetMultiSignedData adds a
            // signature to it.
            syntax.InitSign(signed);
            byte[] twice = syntax.GetMultiSignedData();

            // Splitting on the tag gives one more piece than there are tags, so 3 pieces minus 1
            // means 2 signatures.
            Assert.Equal(2, Text(twice).Split(new[] { "<SignatureValue" }, StringSplitOptions.None).Length - 1);
            Assert.True(syntax.VerifySignedData(twice, cert, false));
        }

        [Fact]
        public void SignsAnAttachedFile()
        {
            // Bytes 250 and 255 are not valid UTF-8 on their own, so the file has to be carried as
            // binary.
            byte[] file = { 0, 1, 2, 250, 255 };
            syntax.InitSign(file);
            // The id contains a quote and an ampersand that need XML escaping, and it must come
            // back unchanged.
            byte[] signed = syntax.GetOriginalSignedData("tender \"A&B\".pdf");

            Assert.True(syntax.VerifyOriginalSignedData(signed, cert, false));
            Assert.Equal(file, syntax.RestoreOriginalSignedData());
            Assert.Equal("tender \"A&B\".pdf", syntax.GetOriginalSignedDataId());
        }

        [Fact]
        public void SignsWithAKeyMadeOnTheSpot()
        {
            // without a key length in applet-local-sign.properties the key is as long as the table asks
            string settings = Path.Combine(TestEnvironment.LibraryDir, "applet-local-sign.properties");
            string shipped = File.ReadAllText(settings);
            // The settings are cut down to the algorithm alone; the finally block restores the
            // file even when an assertion fails.
            File.WriteAllText(settings, "publicAlgorithm=RSA");
            try
            {
                EbAppletLocalEncryptionUtils defaults = new EbAppletLocalEncryptionUtils();
                defaults.GenerateKeyPair();
                Assert.Equal(2048, defaults.GetPublicKey().Modulus.BitLength);
            }
            finally
            {
                File.WriteAllText(settings, shipped);
            }

            EbAppletLocalEncryptionUtils local = new EbAppletLocalEncryptionUtils();
            local.GenerateKeyPair();
            EbAlgorithmUtils algorithms = new EbAlgorithmUtils();
            byte[] signed = new EbXMLDomAppletLocalSignatureGenerator(local, algorithms).GenerateSignature(Encoding.UTF8.GetBytes(document), null).GetEncoded();

            // The public modulus, as printed by ToString, appears in the signature's key data.
            Assert.Contains(local.GetPublicKey().Modulus.ToString(), Text(signed));
            EbXMLDomVerifier verifier = new EbXMLDomVerifier(local, algorithms, false);
            Assert.True(verifier.Verify(signed, null));
            Assert.Contains("入札金額 1000", Text(verifier.GetObjectData()));

            // the key in the document is not trusted: only the key the verifier holds counts,
            // and a key value without an X509Certificate element is read
            EbAppletLocalEncryptionUtils other = new EbAppletLocalEncryptionUtils();
            other.GenerateKeyPair();
            // A verifier holding a different key rejects the signature even though the document
            // carries the signer's key.
            Assert.False(new EbXMLDomVerifier(other, algorithms, false).Verify(signed, null));
            EbAppletLocalEncryptionUtils receiver = new EbAppletLocalEncryptionUtils();
            receiver.SetPublicKey(local.GetPublicKey());
            // Removing X509Data leaves only the key value, which the receiver, holding just the
            // public key, must still accept.
            byte[] keyValueOnly = Encoding.UTF8.GetBytes(Regex.Replace(Text(signed), "<X509Data>.*</X509Data>", ""));
            Assert.True(new EbXMLDomVerifier(receiver, algorithms, false).Verify(keyValueOnly, null));
        }

        [Fact]
        public void EncryptsForARecipientAndRestores()
        {
            byte[] data = Encoding.UTF8.GetBytes(document);
            syntax.InitEncrypt(data, TestEnvironment.CardKeyDer(false));
            byte[] encryptedData = syntax.GetEncryptedData();
            byte[] encryptedKey = syntax.GetEncryptedKeyInfo();
            Assert.Contains("http://www.w3.org/2001/04/xmlenc#", Text(encryptedData));
            Assert.Contains("<EncryptedKey", Text(encryptedKey));

            // A second syntax from the factory plays the receiver, so nothing is shared with the
            // sender's state.
            EbCryptoMessageSyntax receiver = ((EbDefaultUsefulEncryption)EbUsefulEncryptionFactory.GetInstance()).GetCryptoMessageSyntax();
            // RestoreKeyInfo reads the wrapped key from the EncryptedKey document, and RSA
            // decryption with CardKeyDer(true) unwraps it.
            byte[] key = service.GetEncryptionUtils().Decrypt(receiver.RestoreKeyInfo(encryptedKey), TestEnvironment.CardKeyDer(true), "RSA");
            // The unwrapped bytes become a CommonKey, and decrypting with it must give back the
            // original bytes exactly.
            Assert.Equal(data, receiver.RestoreEncryptedData(encryptedData, new CommonKey(key, null)));
        }
    }
}

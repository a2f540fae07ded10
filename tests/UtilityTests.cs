/*
 * Tests the shared utility classes against the installed settings: XML parsing, serialization,
 * search and replacement, invoice stamping, XSLT, canonicalization, zip packing, method numbering,
 * DER coding, LDAP URI and DN parsing, message formatting, Base64 and hex, and settings-file
 * parsing. Work files go under TestEnvironment.Temp, which the fixture deletes, while a settings
 * file other than ebid, certs or crls must be deleted by the test that wrote it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using jp.co.caltetix.ome.component.utility;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility;
using jp.or.telredor.ebidfw.common.utility.crypto;
using jp.or.telredor.ebidfw.common.utility.environment;
using jp.or.telredor.ebidfw.common.utility.xml;
using Xunit;

namespace Security.Tests
{
    [Collection("installation")]
    public class UtilityTests
    {
        /// <summary>
        /// One ITEM with an id attribute and DATA and VIEW children, then a NAME; most XML and
        /// transform tests read or change this document.
        /// </summary>
        private const string bid = "<ROOT><ITEM id=\"a\"><DATA>データ</DATA><VIEW>表示</VIEW></ITEM><NAME>入札</NAME></ROOT>";
        private static readonly string stylesheet = Path.Combine(TestEnvironment.Temp, "names.xslt");

        /// <summary>
        /// Written once, before the class is first used, the stylesheet outputs the text of
        /// /ROOT/NAME inside an OUT element with no XML declaration.
        /// </summary>
        static UtilityTests()
        {
            File.WriteAllText(stylesheet,
                "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                "<xsl:output method=\"xml\" omit-xml-declaration=\"yes\"/>" +
                "<xsl:template match=\"/\"><OUT><xsl:value-of select=\"/ROOT/NAME\"/></OUT></xsl:template></xsl:stylesheet>");
        }

        [Fact]
        public void ParsesSerializesAndSeeksXml()
        {
            XmlDocument document = XmlUtils.CreateDocument(bid);
            Assert.Equal("ROOT", XmlUtils.CreateDocument(Encoding.UTF8.GetBytes(bid)).DocumentElement.Name);
            string file = Path.Combine(TestEnvironment.Temp, "bid.xml");
            File.WriteAllText(file, bid);
            using (FileStream stream = File.OpenRead(file))
            {
                Assert.Equal("入札", XmlUtils.CreateDocument(stream).DocumentElement.LastChild.InnerText);
            }

            // With true the string starts directly at the root element, so no declaration precedes
            // it; the false case is checked only after StripXmlHeader.
            string serialized = XmlUtils.SerializeXmlToString(document, "UTF-8", true);
            Assert.StartsWith("<ROOT>", serialized);
            Assert.Contains("<NAME>入札</NAME>", serialized);
            Assert.StartsWith("<ROOT>", Encoding.UTF8.GetString(XmlUtils.StripXmlHeader(XmlUtils.SerializeXml(document, "UTF-8", false))));

            // The copy is independent: an element added to it is found there but not in the
            // original.
            XmlDocument copy = XmlUtils.DeepCopy(document);
            copy.DocumentElement.AppendChild(XmlUtils.CreateElementWithText(copy, "ADDED", "追加"));
            Assert.Equal("追加", XmlUtils.GetTextByTagName(copy.DocumentElement, "ADDED"));
            Assert.Null(XmlUtils.SeekElementByTagName(document, "ADDED"));

            // a declared UTF-8 document written in Shift_JIS, read back and copied
            XmlDocument declared = XmlUtils.CreateDocument("<?xml version=\"1.0\" encoding=\"UTF-8\"?>" + bid);
            // Serializing in Shift_JIS leaves the source declaration at UTF-8, while the bytes
            // read back declare Shift_JIS yet hold the same element markup, and a deep copy of
            // them keeps it too.
            byte[] shiftJis = XmlUtils.SerializeXml(declared, "Shift_JIS", false);
            Assert.Equal("UTF-8", ((XmlDeclaration)declared.FirstChild).Encoding);
            XmlDocument readBack = XmlUtils.CreateDocument(shiftJis);
            Assert.Equal("Shift_JIS", ((XmlDeclaration)readBack.FirstChild).Encoding);
            Assert.Equal(declared.DocumentElement.OuterXml, readBack.DocumentElement.OuterXml);
            Assert.Equal(declared.DocumentElement.OuterXml, XmlUtils.DeepCopy(readBack).DocumentElement.OuterXml);

            Assert.Equal("ITEM", XmlUtils.SeekElementByAttribute(document.DocumentElement, "id", "a").Name);
            Assert.Equal("データ", XmlUtils.GetTextData(XmlUtils.SeekElementByTagName(document.DocumentElement, "DATA")));
            Assert.Equal(XmlNodeType.Text, XmlUtils.SeekNodeByNodeType(document.DocumentElement, (short)XmlNodeType.Text).NodeType);
            Assert.Equal("入札", XmlUtils.SearchVal(document, "NAME"));
            // SearchValData and SearchValView read the DATA and VIEW children of the named
            // element, and the three-argument SearchVal names the child directly.
            Assert.Equal("データ", XmlUtils.SearchValData(document, "ITEM"));
            Assert.Equal("表示", XmlUtils.SearchValView(document, "ITEM"));
            Assert.Equal("データ", XmlUtils.SearchVal(document, "ITEM", "DATA"));

            // Replace returns how many values it changed: one ITEM has a DATA child and one NAME
            // exists, so each call reports 1.
            Assert.Equal(1, XmlUtils.Replace(document, "ITEM", "DATA", "新"));
            Assert.Equal("新", XmlUtils.SearchValData(document, "ITEM"));
            Assert.Equal(1, XmlUtils.Replace(document, "NAME", "名"));
            Assert.Equal("名", XmlUtils.SearchVal(document, "NAME"));
        }

        [Fact]
        public void WritesTheInvoiceTimeWithMilliseconds()
        {
            XmlDocument document = XmlUtils.CreateDocument();
            XmlElement invoice = XmlUtils.CreateInvoice(document, "OK", "handler");

            Assert.Equal("OK", invoice.GetAttribute("STATUS"));
            // TIME has hours, minutes, seconds and milliseconds all separated by colons, for
            // example 09:05:07:042, with no dot before the milliseconds.
            Assert.Matches(@"^\d\d:\d\d:\d\d:\d\d\d$", invoice.GetAttribute("TIME"));
        }

        [Fact]
        public void TransformsWithAStylesheet()
        {
            XmlDocument document = XmlUtils.CreateDocument(bid);
            Assert.Equal("入札", XsltTransformer.Transform(stylesheet, document).DocumentElement.InnerText);

            MemoryStream result = new MemoryStream();
            XsltTransformer.Transform(XmlReader.Create(stylesheet), XmlReader.Create(new StringReader(bid)), result);
            Assert.Contains("<OUT>入札</OUT>", Encoding.UTF8.GetString(result.ToArray()));

            Assert.Contains("<OUT>入札</OUT>", XsltTransformer.Transform(stylesheet, Encoding.UTF8.GetBytes(bid), "UTF-8"));

            // a transform that fails fails again on the retry for its own reason, the stylesheet read anew
            string stop = Path.Combine(TestEnvironment.Temp, "stop.xslt");
            // no-bid() is not a function XSLT knows, so evaluation fails and the XsltException
            // message names it.
            File.WriteAllText(stop, "<xsl:stylesheet version=\"1.0\" xmlns:xsl=\"http://www.w3.org/1999/XSL/Transform\">" +
                "<xsl:template match=\"/\"><OUT><xsl:value-of select=\"no-bid()\"/></OUT></xsl:template></xsl:stylesheet>");
            Assert.Contains("no-bid()", Assert.Throws<System.Xml.Xsl.XsltException>(() => XsltTransformer.Transform(stop, document)).Message);
        }

        [Fact]
        public void CanonicalizesAsTheSignatureCodeDoes()
        {
            string text = "<a z=\"1\" b=\"&lt;2&gt;\"><!-- note --><c>x &amp; y</c><d/></a>";
            string expected = "<a b=\"&lt;2&gt;\" z=\"1\"><c>x &amp; y</c><d></d></a>";

            Assert.Equal("a&lt;b &amp; c", Encoding.UTF8.GetString(new EbXMLCanonicalizer().Canonicalize("a<b & c")));
            // The expected form shows the rules: attributes sorted by name, the comment dropped,
            // entity escapes kept and the empty d written as a start and end tag pair.
            Assert.Equal(expected, Encoding.UTF8.GetString(new EbXMLCanonicalizer().Canonicalize(XmlUtils.CreateDocument(text).DocumentElement)));

            MemoryStream serialized = new MemoryStream();
            // The bytes written parse again; the last child is d, so its previous sibling c gives
            // back the unescaped text.
            new EbXMLCanonicalizer().SerializeXmlRecursive(XmlUtils.CreateDocument(text).DocumentElement, serialized, "UTF-8");
            Assert.Equal("x & y", XmlUtils.CreateDocument(serialized.ToArray()).DocumentElement.LastChild.PreviousSibling.InnerText);
        }

        [Fact]
        public void ZipsAndReadsTheFirstFile()
        {
            MemoryStream archive = new MemoryStream();
            Zipper writer = new Zipper(archive);
            // A folder entry with no bytes comes first, so GetData must skip it and return the
            // first real file, here the one with a Japanese name.
            writer.Packing("folder/", new byte[0]);
            writer.Packing("入札.txt", Encoding.UTF8.GetBytes("first"));
            writer.Packing("second.txt", Encoding.UTF8.GetBytes("second"));
            writer.OutputFinish();

            Assert.Equal("first", Encoding.UTF8.GetString(new Zipper(new MemoryStream(archive.ToArray(), false)).GetData()));

            // an archive read through a writable stream is left as it was
            MemoryStream readWrite = new MemoryStream();
            readWrite.Write(archive.ToArray(), 0, (int)archive.Length);
            readWrite.Position = 0;
            Zipper reader = new Zipper(readWrite);
            Assert.Equal("first", Encoding.UTF8.GetString(reader.GetData()));
            reader.Close();
            Assert.Equal(archive.ToArray(), readWrite.ToArray());

            MemoryStream onlyFolder = new MemoryStream();
            Zipper folderWriter = new Zipper(onlyFolder);
            folderWriter.Packing("folder/", new byte[0]);
            folderWriter.OutputFinish();
            Assert.Null(new Zipper(new MemoryStream(onlyFolder.ToArray(), false)).GetData());
        }

        [Fact]
        public void NumbersMethodsByVisibilityAndName()
        {
            // Codes are three-digit, zero-padded numbers per method overload of the given type; a
            // name with no method gives null.
            MethodCodeFactroy codes = MethodCodeFactroy.GetInstance(typeof(EbUnicode));

            Assert.Equal("001", codes.GetCode("Convert", new[] { typeof(string) }));
            Assert.Equal("002", codes.GetCode("Convert", new[] { typeof(string), typeof(char[]), typeof(char[]) }));
            Assert.Null(codes.GetCode("Missing", Type.EmptyTypes));
        }

        [Fact]
        public void EncodesAndDecodesDer()
        {
            byte[] oid = EbDEREncoder.Encode(EbDERDecoder.TagObjectIdentifier, EbDEREncoder.ToObjectIdentifier("1.2.840.113549.1.1.11"));
            Assert.Equal("1.2.840.113549.1.1.11", new EbDERDecoder(oid).GetObjectIdentifier());

            byte[] sequence = EbDEREncoder.Encode(EbDERDecoder.TagSequence, new List<byte[]> { oid, EbDEREncoder.Encode(EbDERDecoder.TagUtf8String, Encoding.UTF8.GetBytes("入札")) });
            EbDERDecoder decoder = new EbDERDecoder(sequence);
            Assert.True(decoder.IsSequence());
            List<byte[]> items = decoder.GetSequence();
            Assert.Equal(oid, items[0]);
            Assert.Equal("入札", new EbDERDecoder(items[1]).GetUTF8String());

            EbDERDecoder cert = new EbDERDecoder(TestEnvironment.Card.GetEncoded());
            // A certificate is a sequence whose first element is the to-be-signed part; there
            // element 0 is the explicit version, 1 the serial number and 2 the signature algorithm
            // identifier, whose first element is an OID.
            List<byte[]> tbs = new EbDERDecoder(cert.GetSequence()[0]).GetSequence();
            Assert.Equal(TestEnvironment.Card.SerialNumber.ToString(), new EbDERDecoder(tbs[1]).GetInteger().ToString());
            Assert.Equal("1.2.840.113549.1.1.11", new EbDERDecoder(new EbDERDecoder(tbs[2]).GetSequence()[0]).GetObjectIdentifier());

            // sequences inside another one, and a bit string with unused bits
            byte[] pair = EbDEREncoder.Encode(EbDERDecoder.TagSequence, new List<byte[]> { sequence, sequence });
            EbDERDecoder nested = new EbDERDecoder(EbDEREncoder.Encode(EbDERDecoder.TagSequence, new List<byte[]> { pair, sequence }));
            // On this one decoder, after GetLength, GetSequenceArray is expected to give the two
            // copies of sequence inside pair, and GetSequence then the OID and UTF8String
            // elements.
            nested.GetLength();
            Assert.Equal(new List<byte[]> { sequence, sequence }, nested.GetSequenceArray());
            Assert.Equal(items, nested.GetSequence());
            // The bytes are tag 3 for BIT STRING, length 2, then the unused-bit count 5 and the
            // data byte; only the data byte comes back.
            Assert.Equal(new byte[] { 0xA0 }, new EbDERDecoder(new byte[] { 3, 2, 5, 0xA0 }).GetBitString());
        }

        [Fact]
        public void ParsesLdapUrisAndDistinguishedNames()
        {
            // Port 1389 is parsed from the authority, %20 in the DN decodes to a space, and the
            // attribute is the part after the first question mark.
            EbLdapURI uri = new EbLdapURI("ldap://localhost:1389/CN=CA%201,O=Test,C=JP?certificateRevocationList");
            uri.Parse();
            Assert.Equal("localhost", uri.GetHost());
            Assert.Equal(1389, uri.GetPort());
            Assert.Equal("CN=CA 1,O=Test,C=JP", uri.GetDN());
            Assert.Equal("certificateRevocationList", uri.GetAttribute());
            Assert.False(EbLdapURI.IsLdapURI("http://localhost/"));
            // %3B decodes to the semicolon of ;binary, and the scope and filter parts after later
            // question marks stay out of the attribute.
            uri = new EbLdapURI("ldap://localhost/CN=CA%201,C=JP?certificateRevocationList%3Bbinary?base?(objectClass=*)");
            uri.Parse();
            Assert.Equal("certificateRevocationList;binary", uri.GetAttribute());

            // Spaces around = and commas are trimmed, inner runs of spaces collapse to one, and
            // types and values are upper-cased, so o=Test becomes O=TEST.
            Assert.Equal("CN=CA 1,O=TEST,C=JP", EbDNUtils.GetInstance().CanonicalDN(" cn = CA   1 , o=Test,C=JP"));
            // A quoted value keeps its comma, the space after a separating comma is dropped, and
            // each part comes back as a type and value pair.
            List<List<string>> parts = DNUtils.SplitDN("CN=入札 太郎, OU=\"a,b\", C=JP");
            Assert.Equal(new[] { "CN", "入札 太郎" }, parts[0]);
            Assert.Equal(new[] { "OU", "a,b" }, parts[1]);
            Assert.Equal(3, parts.Count);

            EbBridgeDN.Init();
            Dictionary<string, string> bridges = EbBridgeDN.GetBridgeMap();
            Assert.Contains(EbBridgeDN.GpkiBcaDn, bridges.Keys);
        }

        [Fact]
        public void FormatsMessagesAndExceptions()
        {
            EnvironmentException environment = new EnvironmentException("reason", "Identifier", 7, new IOException("io"));
            // The message joins the full type name, Identifier.number, the reason and, after a
            // newline and tab, the nested exception's type name without its message.
            Assert.Equal("jp.or.telredor.ebidfw.common.exception.EnvironmentException: Identifier.7: reason; nested exception is: \n\tSystem.IO.IOException", environment.GetMessage());

            // Codes and messages are chosen by exception type, and the message is the fixed text
            // for that type with the exception's own text in square brackets.
            Assert.Equal(EbEncryptionMessage.ErrorCertificateInCrl, EbEncryptionMessage.GetCode(new EbEncryptionCRLException("revoked")));
            Assert.Equal(EbEncryptionMessage.ErrorAlgorithmExpired, EbEncryptionMessage.GetCode(new EbAlgorithmExpiredException("old")));
            Assert.Equal("証明書失効リストに証明書が登録されています。[revoked]", EbEncryptionMessage.GetMessage(new EbEncryptionCRLException("revoked")));

            byte[] bytes = { 0, 1, 2, 250 };
            Assert.Equal(bytes, EbXMLBase64.Decode(EbXMLBase64.Encode(bytes)));
            ComponentException bad = Assert.Throws<ComponentException>(() => EbXMLBase64.Decode("***"));
            Assert.IsType<EncoderException>(bad.InnerException);
            // Hex output is lower case with two digits per byte: 10, 11 and 255 give 0a, 0b and
            // ff.
            Assert.Equal("0a0bff", jp.or.telredor.ebidfw.common.utility.Encoder.HexEncode(new byte[] { 10, 11, 255 }));

            // Each character is looked up in the first array and swapped once for the one at the
            // same index in the second: a becomes b and the original b becomes c, giving b-c
            // rather than c-c.
            Assert.Equal("b-c", new EbUnicode().Convert("a-b", new[] { 'a', 'b' }, new[] { 'b', 'c' }));
        }

        [Fact]
        public void ReadsSettingsEdgeCases()
        {
            TestEnvironment.WriteSettings("edge",
                "# comment=1", "! other=2", "quoted=\"value\"", "single='v'", "lone=\"", "dup=first", "dup=second", "escaped=a\\tb");
            ResourceBundle bundle = new ResourceBundle("edge", Encoding.GetEncoding("shift_jis"));
            try
            {
                Assert.False(bundle.GetKeys().ContainsKey("# comment"));
                Assert.Equal("value", bundle.GetString("quoted"));
                Assert.Equal("v", bundle.GetString("single"));
                Assert.Equal("\"", bundle.GetString("lone"));
                Assert.Equal("first", bundle.GetString("dup"));
                Assert.Equal("a\tb", bundle.GetString("escaped"));
                // By default a backslash followed by t becomes a tab, and passing false returns
                // the raw text.
                Assert.Equal("a\\tb", bundle.GetString("escaped", false));
            }
            finally
            {
                // Remove deletes only ebid, certs and crls, so this file is deleted here, even
                // when an assertion fails.
                File.Delete(Path.Combine(TestEnvironment.LibraryDir, "edge.properties"));
            }
        }
    }
}

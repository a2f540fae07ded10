/*
 * Parses XML written by EbXMLEncryptedGenerator back into EbXMLEncryptedData or
 * EbXMLEncryptedKeyInfo. The original bytes are kept as the encoded form, and the algorithm URI
 * and decoded ciphertext are pulled from the document. Elements are looked up in the namespace
 * constant shared with the generator, so both sides must agree on element names and namespace.
 * Signatures are only wrapped as raw bytes; their XML is not read.
 */
using System;
using System.IO;
using System.Xml;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLEncryptedFactorySpi クラス</para>
    /// <para>説明: EbXMLEncryptedGenerator が生成した XML を解析して、暗号文・署名の各クラスに復元する。</para>
    /// 
    /// <para>
    /// Created: 2026/12/13
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedFactorySpi
    {
        public EbXMLEncryptedData GenerateEncryptedData(EbXMLEncodedSpec argEncodedSpec)
        {
            XmlDocument document = Load(argEncodedSpec);
            // The encoding is fixed to "BASE64" because GetCipherValue always reads the cipher
            // value as Base64 text.
            return new EbXMLEncryptedData(argEncodedSpec.GetEncoded(), GetAlgorithm(document), "BASE64", GetCipherValue(document));
        }

        public EbXMLEncryptedKeyInfo GenerateEncryptedKeyInfo(EbXMLEncodedSpec argEncodedSpec)
        {
            XmlDocument document = Load(argEncodedSpec);
            return new EbXMLEncryptedKeyInfo(argEncodedSpec.GetEncoded(), GetAlgorithm(document), "BASE64", GetCipherValue(document));
        }

        public EbXMLSignature GenerateSignature(EbXMLEncodedSpec argEncodedSpec)
        {
            return new EbXMLSignature(argEncodedSpec.GetEncoded(), null, null, null, null);
        }

        private XmlDocument Load(EbXMLEncodedSpec argEncodedSpec)
        {
            XmlDocument document = new XmlDocument();
            // Each Generate call parses the bytes again, and nothing is cached between calls.
            document.Load(new MemoryStream(argEncodedSpec.GetEncoded()));
            return document;
        }

        private String GetAlgorithm(XmlDocument argDocument)
        {
            // GetElementsByTagName searches every descendant, so the first EncryptionMethod in
            // document order is used. The input must contain one.
            return ((XmlElement)argDocument.GetElementsByTagName("EncryptionMethod", EbXMLEncryptedGenerator.XmlEncNamespace)[0]).GetAttribute("Algorithm");
        }

        private byte[] GetCipherValue(XmlDocument argDocument)
        {
            return EbXMLBase64.Decode(argDocument.GetElementsByTagName("CipherValue", EbXMLEncryptedGenerator.XmlEncNamespace)[0].InnerText);
        }
    }
}

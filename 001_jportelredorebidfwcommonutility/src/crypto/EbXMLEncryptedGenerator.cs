/*
 * Builds an XML Encryption EncryptedData or EncryptedKey element from an algorithm URI and raw
 * ciphertext. The element is returned as UTF-8 bytes inside the matching result object.
 * GetInstance gives a fresh object, Init stores the algorithm, encoding and ciphertext, and then a
 * Generate method is called. Those fields are read only at generation time, so Init must come
 * first. EbXMLEncryptedFactorySpi reads this same structure back.
 */
using System;
using System.Text;
using System.Xml;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLEncryptedGenerator クラス</para>
    /// <para>説明: 暗号文から XML Encryption の EncryptedData 要素、EncryptedKey 要素を生成する。</para>
    /// 
    /// <para>
    /// Created: 2026/12/13
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedGenerator
    {
        /// <summary>
        /// EbXMLEncryptedFactorySpi searches for elements in this namespace, so generated XML
        /// parses back only while both use it.
        /// </summary>
        internal static readonly String XmlEncNamespace = "http://www.w3.org/2001/04/xmlenc#";
        private static readonly String typeElement = "http://www.w3.org/2001/04/xmlenc#Element";

        private String algorithm;
        /// <summary>
        /// The encoding is passed on to the result objects only; it is never written into the XML.
        /// </summary>
        private String encoding;
        private byte[] cipherValue;

        public static EbXMLEncryptedGenerator GetInstance()
        {
            return new EbXMLEncryptedGenerator();
        }

        /// <summary>
        /// 生成する要素の内容を設定する。
        /// </summary>
        /// <param name="argAlgorithm">EncryptionMethod の Algorithm に書くアルゴリズム</param>
        /// <param name="argEncoding">暗号文のエンコード（"BASE64"）</param>
        /// <param name="argCipherValue">暗号文</param>
        public void Init(String argAlgorithm, String argEncoding, byte[] argCipherValue)
        {
            this.algorithm = argAlgorithm;
            this.encoding = argEncoding;
            this.cipherValue = argCipherValue;
        }

        /// <summary>
        /// EncryptedData 要素を生成する。
        /// </summary>
        public EbXMLEncryptedData GenerateEncryptedData()
        {
            return new EbXMLEncryptedData(Generate("EncryptedData"), algorithm, encoding, cipherValue);
        }

        /// <summary>
        /// EncryptedKey 要素を生成する。
        /// </summary>
        public EbXMLEncryptedKeyInfo GenerateEncryptedKeyInfo()
        {
            return new EbXMLEncryptedKeyInfo(Generate("EncryptedKey"), algorithm, encoding, cipherValue);
        }

        private byte[] Generate(String argElementName)
        {
            XmlDocument document = new XmlDocument();
            XmlElement root = document.CreateElement(argElementName, XmlEncNamespace);
            // The comparison is ordinal and case-sensitive, so only "EncryptedData" receives the
            // Type attribute. EncryptedKey gets none.
            if (argElementName.Equals("EncryptedData"))
            {
                root.SetAttribute("Type", typeElement);
            }
            XmlElement method = document.CreateElement("EncryptionMethod", XmlEncNamespace);
            method.SetAttribute("Algorithm", algorithm);
            root.AppendChild(method);
            XmlElement cipherData = document.CreateElement("CipherData", XmlEncNamespace);
            XmlElement value = document.CreateElement("CipherValue", XmlEncNamespace);
            // The ciphertext is stored as Base64 text, which the factory turns back into bytes
            // with EbXMLBase64.Decode.
            value.InnerText = EbXMLBase64.Encode(cipherValue);
            cipherData.AppendChild(value);
            root.AppendChild(cipherData);
            document.AppendChild(root);
            // No declaration node is added, so OuterXml holds only the root element's markup.
            return Encoding.UTF8.GetBytes(document.OuterXml);
        }
    }
}

/*
 * Holds the parts of an encrypted item: encoded bytes, algorithm name, encoding name and cipher
 * value. All are fixed once at construction and exposed through getters. Subclasses implement
 * GetFormat to label the kind of item.
 */
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLEncrypted クラス</para>
    /// <para>説明: 暗号文を定義するクラス</para>
    /// <para>
    /// 作成日: 2005/10/21
    /// </para>
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// </summary>
    public abstract class EbXMLEncrypted
    {

        /// <summary>
        /// The arrays are stored and returned as references, so changes made by the caller to an
        /// array after construction show through the getters.
        /// </summary>
        private byte[] encoded;
        private String algorithm;
        private String encoding;
        private byte[] cipherValue;

        /// <summary>
        /// Each concrete subclass returns a fixed label; EbXMLEncryptedData returns
        /// "EbXMLEncryptedData".
        /// </summary>
        public abstract String GetFormat();

        public EbXMLEncrypted(byte[] argEncoded, String argAlgorithm, String argEncoding, byte[] argCipherValue)
        {
            this.encoded = argEncoded;
            this.algorithm = argAlgorithm;
            this.encoding = argEncoding;
            this.cipherValue = argCipherValue;
        }


        /// <summary>
        /// 復号された情報を取得する。
        /// </summary>
        public byte[] GetEncoded()
        {
            return encoded;
        }

        /// <summary>
        /// 暗号化を行ったアルゴリズムを取得する。
        /// </summary>
        public String GetAlgorithm()
        {
            return algorithm;
        }


        /// <summary>
        /// 暗号化を行ったエンコードを取得する。
        /// </summary>
        public String GetEncoding()
        {
            return encoding;
        }


        /// <summary>
        /// 暗号化された情報を取得する。
        /// </summary>
        public byte[] GetCipherValue()
        {
            return cipherValue;
        }
    }
}

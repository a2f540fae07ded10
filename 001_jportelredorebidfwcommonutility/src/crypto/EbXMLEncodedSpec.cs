using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{

    /// <summary>
    /// <para>タイトル: EbXMLEncodedSpec クラス</para>
    /// <para>説明: 公開鍵の暗号化文に関する仕様（SPKIで定義された公開鍵型）。是を情報文要素に含める場合は、その型を表すURIをURI属性に保持しなければならない。EbXML SPKIで拡張した。</para>
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public abstract class EbXMLEncodedSpec
    {

        /// <summary>
        /// The array is stored and returned by reference, so later changes by the caller are
        /// visible through GetEncoded.
        /// </summary>
        private byte[] encoded;

        /// <summary>
        /// EbXMLEncryptedDataEncodedSpec returns "EbXMLEncryptedData", the same value
        /// EbXMLEncryptedData uses.
        /// </summary>
        public abstract String GetFormat();

        public EbXMLEncodedSpec(byte[] argEncoded)
        {
            this.encoded = argEncoded;
        }

        /// <summary>
        /// SPKIの情報を取得する。
        /// </summary>
        public byte[] GetEncoded()
        {
            return encoded;
        }
    }
}

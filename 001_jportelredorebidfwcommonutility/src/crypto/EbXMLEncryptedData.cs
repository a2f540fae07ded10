/*
 * Concrete EbXMLEncrypted labelled "EbXMLEncryptedData". The constructor passes all four values to
 * the base unchanged.
 */
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLEncryptedData クラス</para>
    /// <para>説明: EbXMLEncryptedDataを定義するクラス。</para>
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedData : EbXMLEncrypted
    {
        public EbXMLEncryptedData(byte[] argEncoded, String argAlgorithm, String argEncoding, byte[] argCipherValue)
                        : base(argEncoded, argAlgorithm, argEncoding, argCipherValue)
        {
        }

        public override String GetFormat()
        {
            // Same string that EbXMLEncryptedDataEncodedSpec.GetFormat returns.
            return "EbXMLEncryptedData";
        }
    }
}

/*
 * Result type for an EncryptedKey element. Through the EbXMLEncrypted base it carries the encoded
 * XML, algorithm, encoding and ciphertext.
 */
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLEncryptedKeyInfo クラス</para>
    /// <para>説明: EbXMLEncryptedKeyInfoを定義するクラス。</para>
    /// 
    /// <para>
    /// Created: 2026/12/13
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedKeyInfo : EbXMLEncrypted
    {
        public EbXMLEncryptedKeyInfo(byte[] argEncoded, String argAlgorithm, String argEncoding, byte[] argCipherValue)
                        : base(argEncoded, argAlgorithm, argEncoding, argCipherValue)
        {
        }

        public override String GetFormat()
        {
            // Same format string that EbXMLEncryptedKeyInfoEncodedSpec reports for its input.
            return "EbXMLEncryptedKeyInfo";
        }
    }
}

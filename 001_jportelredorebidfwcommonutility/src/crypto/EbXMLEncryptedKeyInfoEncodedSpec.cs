/*
 * Wraps encoded EncryptedKey XML bytes as an EbXMLEncodedSpec.
 * EbXMLEncryptedFactorySpi.GenerateEncryptedKeyInfo takes this spec as its input.
 */
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{

    /// <summary>
    /// <para>タイトル: EbXMLEncryptedKeyInfoEncodedSpec クラス</para>
    /// <para>説明: EbXMLEncryptedKeyInfo形式を生成するために、必要なEncodedSpec体系を作る。今後のアップなどのために、予約する形になっている。</para>
    /// 
    /// <para>
    /// Created: 2026/12/13
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedKeyInfoEncodedSpec : EbXMLEncodedSpec
    {

        public EbXMLEncryptedKeyInfoEncodedSpec(byte[] argEncoded)
                : base(argEncoded)
        {
        }

        public override String GetFormat()
        {
            // Matches the string EbXMLEncryptedKeyInfo.GetFormat returns, so the spec and the
            // parsed object name one format.
            return "EbXMLEncryptedKeyInfo";
        }
    }
}

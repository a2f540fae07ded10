/*
 * Concrete EbXMLEncodedSpec that only wraps the given bytes and reports the format label
 * "EbXMLEncryptedData".
 */
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{

    /// <summary>
    /// <para>タイトル: EbXMLEncryptedDataEncodedSpec クラス</para>
    /// <para>説明: EbXMLEncryptedData形式を生成するために、必要なEncodedSpec体系を作る。今後のアップなどのために、予約する形になっている。</para>
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedDataEncodedSpec : EbXMLEncodedSpec
    {

        public EbXMLEncryptedDataEncodedSpec(byte[] argEncoded)
                : base(argEncoded)
        {
        }

        public override String GetFormat()
        {
            // Identical to the label EbXMLEncryptedData reports.
            return "EbXMLEncryptedData";
        }
    }
}

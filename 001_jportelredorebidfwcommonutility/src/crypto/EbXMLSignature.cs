using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLSignature クラス</para>
    /// <para>説明: 署名付きXML文書を定義するクラス。</para>
    /// 
    /// <para>
    /// Created: 2026/12/13
    /// </para>
    /// 
    /// </summary>
    public class EbXMLSignature : EbXMLEncrypted
    {
        /// <param name="argEncoded">署名付きXML文書</param>
        /// <param name="argAlgorithm">署名アルゴリズム</param>
        /// <param name="argEncoding">署名値のエンコード</param>
        /// <param name="argSignatureValue">署名値</param>
        /// <param name="argCertificate">署名者証明書（今後のために予約）</param>
        public EbXMLSignature(byte[] argEncoded, String argAlgorithm, String argEncoding, byte[] argSignatureValue, byte[] argCertificate)
                        : base(argEncoded, argAlgorithm, argEncoding, argSignatureValue)
        {
        }

        public override String GetFormat()
        {
            return "EbXMLSignature";
        }
    }
}

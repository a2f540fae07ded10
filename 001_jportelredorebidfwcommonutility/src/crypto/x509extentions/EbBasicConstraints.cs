/*
 * Decodes the BasicConstraints extension through EbExtensionValue.Parse and BouncyCastle, and
 * exposes only whether the certificate is a CA.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// BasicConstraints 拡張
    /// </summary>
    public class EbBasicConstraints
    {
        private BasicConstraints value;

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbBasicConstraints(byte[] argExtensionValue)
        {
            value = BasicConstraints.GetInstance(EbExtensionValue.Parse(argExtensionValue));
        }

        /// <returns>CA 証明書の場合 true</returns>
        public bool IsCa()
        {
            // An absent cA field reads as false, which is its ASN.1 default.
            return value.IsCA();
        }
    }
}

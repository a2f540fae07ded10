/*
 * Decodes the SubjectAltName extension through EbExtensionValue.Parse into BouncyCastle
 * GeneralNames.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// SubjectAltName 拡張
    /// </summary>
    public class EbSubjectAltName
    {
        private GeneralNames value;

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbSubjectAltName(byte[] argExtensionValue)
        {
            value = GeneralNames.GetInstance(EbExtensionValue.Parse(argExtensionValue));
        }

        /// <returns>GeneralNames</returns>
        public EbGeneralNames GetGeneralNames()
        {
            // Returns a fresh EbGeneralNames on each call, wrapping the same parsed value for
            // lookup by tag.
            return new EbGeneralNames(value);
        }
    }
}

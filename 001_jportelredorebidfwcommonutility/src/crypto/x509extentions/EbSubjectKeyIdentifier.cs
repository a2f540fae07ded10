/*
 * Reads the SubjectKeyIdentifier extension via EbExtensionValue.Parse and BouncyCastle, and
 * exposes its key identifier bytes.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// SubjectKeyIdentifier 拡張
    /// </summary>
    public class EbSubjectKeyIdentifier
    {
        private SubjectKeyIdentifier value;

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbSubjectKeyIdentifier(byte[] argExtensionValue)
        {
            value = SubjectKeyIdentifier.GetInstance(EbExtensionValue.Parse(argExtensionValue));
        }

        /// <returns>鍵識別子</returns>
        public byte[] GetKeyIdentifier()
        {
            // The bytes are the KeyIdentifier OCTET STRING contents, which AuthorityKeyIdentifier
            // values of issued certificates are compared with.
            return value.GetKeyIdentifier();
        }
    }
}

/*
 * Reads the AuthorityKeyIdentifier extension. EbExtensionValue.Parse strips the OCTET STRING
 * wrapper, BouncyCastle decodes the inner value, and only the key identifier is exposed.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// AuthorityKeyIdentifier 拡張
    /// </summary>
    public class EbAuthorityKeyIdentifier
    {
        private AuthorityKeyIdentifier value;

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbAuthorityKeyIdentifier(byte[] argExtensionValue)
        {
            // Malformed DER surfaces as IOException from Parse. A wrong structure fails inside
            // GetInstance, outside that translation.
            value = AuthorityKeyIdentifier.GetInstance(EbExtensionValue.Parse(argExtensionValue));
        }

        /// <returns>鍵識別子（無い場合 null）</returns>
        public byte[] GetKeyIdentifier()
        {
            return value.GetKeyIdentifier();
        }
    }
}

/*
 * Wraps one GeneralName and renders its value for callers.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// GeneralName
    /// </summary>
    public class EbGeneralName
    {
        private GeneralName value;

        internal EbGeneralName(GeneralName argValue)
        {
            value = argValue;
        }

        /// <returns>directoryName は RFC2253 形式の DN、その他は名前の文字列</returns>
        public object GetName()
        {
            if (value.TagNo == GeneralName.DirectoryName)
            {
                // With reverse set to true, RDNs print from last encoded to first using RFC2253
                // keywords. A name encoded C=JP, O=Test, CN=X becomes "CN=X,O=Test,C=JP".
                return X509Name.GetInstance(value.Name).ToString(true, X509Name.RFC2253Symbols);
            }
            // String types such as a URI's IA5String give their raw text; any other value falls
            // back to ToString.
            return value.Name is IAsn1String ? ((IAsn1String)value.Name).GetString() : value.Name.ToString();
        }
    }
}

/*
 * Decodes the IssuingDistributionPoint CRL extension. It exposes the distribution point name and
 * the two flags that limit the CRL to user or CA certificates.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// IssuingDistributionPoint 拡張
    /// </summary>
    public class EbIssuingDistributionPoint
    {
        private IssuingDistributionPoint value;

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbIssuingDistributionPoint(byte[] argExtensionValue)
        {
            value = IssuingDistributionPoint.GetInstance(EbExtensionValue.Parse(argExtensionValue));
        }

        /// <returns>配布点名（無い場合 null）</returns>
        public EbDistributionPointName GetDistributionPointName()
        {
            // Returns null when distributionPoint is absent. Otherwise it returns a new wrapper
            // whose GetFullName may still be empty for a relative name.
            return value.DistributionPoint == null ? null : new EbDistributionPointName(value.DistributionPoint);
        }

        /// <returns>onlyContainsUserCerts</returns>
        public bool IsOnlyContainsUserCerts()
        {
            // Both flags read as false when absent, which is their ASN.1 default.
            return value.OnlyContainsUserCerts;
        }

        /// <returns>onlyContainsCACerts</returns>
        public bool IsOnlyContainsCACerts()
        {
            return value.OnlyContainsCACerts;
        }
    }
}

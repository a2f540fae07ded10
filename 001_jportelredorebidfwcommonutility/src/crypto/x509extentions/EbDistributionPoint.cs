/*
 * Wraps one BouncyCastle DistributionPoint, as built by EbCRLDistributionPoints, and exposes only
 * its name.
 */
using Org.BouncyCastle.Asn1.X509;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// DistributionPoint
    /// </summary>
    public class EbDistributionPoint
    {
        private DistributionPoint value;

        internal EbDistributionPoint(DistributionPoint argValue)
        {
            value = argValue;
        }

        /// <returns>配布点名（無い場合 null）</returns>
        public EbDistributionPointName GetDistributionPointName()
        {
            // A new EbDistributionPointName is made on each call when the name is present.
            return value.DistributionPointName == null ? null : new EbDistributionPointName(value.DistributionPointName);
        }
    }
}

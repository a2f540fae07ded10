/*
 * Wraps a DistributionPointName and hands out its fullName as EbGeneralNames.
 */
using Org.BouncyCastle.Asn1.X509;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// DistributionPointName
    /// </summary>
    public class EbDistributionPointName
    {
        private DistributionPointName value;

        internal EbDistributionPointName(DistributionPointName argValue)
        {
            value = argValue;
        }

        /// <returns>fullName（nameRelativeToCRLIssuer の場合は空）</returns>
        public EbGeneralNames GetFullName()
        {
            // For nameRelativeToCRLIssuer the wrapper holds null. EbGeneralNames.GetNames then
            // returns empty lists instead of failing.
            return new EbGeneralNames(value.PointType == DistributionPointName.FullName ? GeneralNames.GetInstance(value.Name) : null);
        }
    }
}

/*
 * Decodes the CRLDistributionPoints extension once, in the constructor. Each DistributionPoint is
 * wrapped in an EbDistributionPoint, in extension order.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using System.Collections;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// CRLDistributionPoints 拡張
    /// </summary>
    public class EbCRLDistributionPoints
    {
        /// <summary>
        /// Filled only by the constructor; an extension with no points leaves it empty.
        /// </summary>
        private ArrayList distributionPoints = new ArrayList();

        /// <param name="argExtensionValue">拡張値（OCTET STRING の DER）</param>
        public EbCRLDistributionPoints(byte[] argExtensionValue)
        {
            foreach (DistributionPoint point in CrlDistPoint.GetInstance(EbExtensionValue.Parse(argExtensionValue)).GetDistributionPoints())
            {
                distributionPoints.Add(new EbDistributionPoint(point));
            }
        }

        /// <returns>EbDistributionPoint のリスト</returns>
        public ArrayList getDistributionPoints()
        {
            // Returns the stored list itself, so any change a caller makes is seen by later calls.
            return distributionPoints;
        }
    }
}

/*
 * Filters a GeneralNames value by tag and wraps each match in EbGeneralName. The two tags on offer
 * are directoryName and URI.
 */
using Org.BouncyCastle.Asn1.X509;
using System.Collections;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// GeneralNames
    /// </summary>
    public class EbGeneralNames
    {
        private GeneralNames value;

        internal EbGeneralNames(GeneralNames argValue)
        {
            value = argValue;
        }

        /// <returns>directoryName の EbGeneralName のリスト</returns>
        public ArrayList GetDirectoryName()
        {
            return GetNames(GeneralName.DirectoryName);
        }

        /// <returns>uniformResourceIdentifier の EbGeneralName のリスト</returns>
        public ArrayList GetUniformResourceIdentifier()
        {
            return GetNames(GeneralName.UniformResourceIdentifier);
        }

        /// <summary>
        /// Builds a new list on each call, in the order of the names. For example, [URI a, dirName
        /// b, URI c] asked for URIs gives [a, c], and no match gives an empty list.
        /// </summary>
        private ArrayList GetNames(int argTagNo)
        {
            ArrayList names = new ArrayList();
            // A null value, which EbDistributionPointName passes for relative names, yields an
            // empty list.
            if (value != null)
            {
                foreach (GeneralName name in value.GetNames())
                {
                    if (name.TagNo == argTagNo)
                    {
                        names.Add(new EbGeneralName(name));
                    }
                }
            }
            return names;
        }
    }
}

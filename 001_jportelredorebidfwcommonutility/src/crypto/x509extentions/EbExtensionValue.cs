using Org.BouncyCastle.Asn1;
using System;
using System.IO;

namespace jp.or.telredor.ebidfw.common.utility.crypto.x509extentions
{
    /// <summary>
    /// 拡張領域の値（extnValue の OCTET STRING）を ASN.1 オブジェクトに復元する。
    /// </summary>
    internal static class EbExtensionValue
    {
        /// <summary>
        /// OCTET STRING で包まれた拡張値を外し、中身を ASN.1 オブジェクトとして返す。
        /// </summary>
        /// <param name="argExtensionValue">OCTET STRING の DER</param>
        /// <returns>拡張値の ASN.1 オブジェクト</returns>
        /// <exception cref="IOException">DER として解析できない場合</exception>
        internal static Asn1Object Parse(byte[] argExtensionValue)
        {
            try
            {
                return Asn1Object.FromByteArray(Asn1OctetString.GetInstance(Asn1Object.FromByteArray(argExtensionValue)).GetOctets());
            }
            catch (Exception e) when (!(e is IOException))
            {
                throw new IOException(e.Message, e);
            }
        }
    }
}

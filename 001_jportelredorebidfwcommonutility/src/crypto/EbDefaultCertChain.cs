/*
 * Certificate chain whose encoded form is a PKCS#7 bundle. GetEncoded converts each .NET
 * certificate from the inherited GetCertChain into a BouncyCastle certificate, keeping their
 * order, and lets PkixCertPath encode the resulting list.
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Pkix;
using System.IO;
using log4net;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Asn1.Cms;
using System.Runtime.CompilerServices;
using jp.or.telredor.ebidfw.common.utility.crypto.x509extentions;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// 証明書チェーンのクラス。
	/// </summary>
	public class EbDefaultCertChain : EbCertChain
	{
		internal EbDefaultCertChain()
			: base()
		{
		}
		/// <summary>
		/// 証明書チェーンを生成する。
		/// </summary>
		/// <param name="argInputStream">EbDEREncodableを実装したインプットストリーム</param>
		public EbDefaultCertChain(Stream argInputStream)
			: base(argInputStream)
		{
		}
		/// <summary>
		/// X509証明書を\"PKCS7\"形式にしたものを返す。
		/// </summary>
		/// <returns>　X509証明書を\"PKCS7\"形式にしたデータ</returns>
		public override byte[] GetEncoded()
		{
			List<X509Certificate> certList = new List<X509Certificate>();
			foreach (X509Certificate2 wCert in GetCertChain())
			{
				var cert = DotNetUtilities.FromX509Certificate(wCert);
				certList.Add(cert);
			}
			
			// "PKCS7" is one of the encodings PkixCertPath supports; it carries the certificates
			// in order inside a PKCS#7 structure.
			return new PkixCertPath(certList).GetEncoded("PKCS7");
		}
	}
}

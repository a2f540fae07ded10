/*
 * Builds the XML Signature element for a local signing key. It checks the key length and
 * algorithm, then tries each configured signature algorithm whose key length matches. For that
 * algorithm it canonicalizes SignedInfo, digests it and signs the digest through the encryption
 * utilities. The Signature element then receives SignedInfo, SignatureValue and KeyInfo in that
 * order, and GenerateObject runs last. KeyInfo carries the RSA modulus and exponent of the key,
 * and its X509 elements are created empty.
 */
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using System;
using System.Collections.Generic;
using System.Xml;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// EbXMLDomAppletLocalSignatureGeneratorクラス。
	/// ローカル署名用。
	/// </summary>
	public class EbXMLDomAppletLocalSignatureGenerator : EbXMLDomSignatureGenerator
	{
		/// <summary>
		/// コンストラクタ。
		/// 暗号化ユーティリティ、アルゴリズムユーティリティを受け取り初期化を行う。
		/// </summary>
		/// <param name="argEncryptionUtils">暗号化ユーティリティ。</param>
		/// <param name="argAlgorithmUtils">アルゴリズムユーティリティ。</param>
		public EbXMLDomAppletLocalSignatureGenerator(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils)
			: base(argEncryptionUtils, argAlgorithmUtils)
		{
			// Fails at construction, so the casts to EbAppletLocalEncryptionUtils later in this
			// class cannot fail during signing.
			if (!(encryptionUtils is EbAppletLocalEncryptionUtils))
			{
				throw new ArgumentException("encryptionUtils is not EbAppletLocalEncryptionUtils");
			}
		}

		/// <summary>署名情報の生成。
		/// </summary>
		internal override void GenerateSignature()
		{
			signatureElement = initDocument.CreateElement("Signature", SignaturexmlNS);

			int keyLength = 0;

			try
			{
				keyLength = ((EbAppletLocalEncryptionUtils)encryptionUtils).GetPublicKeyLength();
			}
			catch (EbEncryptionDeviceException ebede)
			{
				// Device and login failures while reading the key are wrapped with an empty
				// algorithm name, since no algorithm has been chosen yet.
				throw CreateException("", ebede);
			}
			catch (EbEncryptionLoginFailedException ebele)
			{
				throw CreateException("", ebele);
			}
			string signAlgorithm = ((EbAppletLocalEncryptionUtils)encryptionUtils).GetPublicAlgorithm();

			List<EbAlgorithmDefine> signAlgorithmList = null;

			try
			{
				// A NoSuchAlgorithmException from validation ends signing before any candidate is
				// tried.
				algorithmUtils.ValidatePublicEncrypt(signAlgorithm, keyLength);
				signAlgorithmList = algorithmUtils.GetSignAlgorithmList();
			}
			catch (NoSuchAlgorithmException nsae)
			{
				throw CreateException("", nsae);
			}

			string signDesArg = null;
			byte[] signatureBytes = null;
			Exception lastException = null;

			foreach (EbAlgorithmDefine ebAlgType in signAlgorithmList)
			{
				// A candidate whose key length differs is skipped. Its InvalidKeyException is kept
				// only as the error to report if nothing succeeds, for example when the key length
				// matches no candidate.
				if (keyLength != ebAlgType.GetKeyLength())
				{
					lastException = new InvalidKeyException("keyLength=" + keyLength);
					continue;
				}

				signDesArg = ebAlgType.GetAlgorithm();
				signatureMethodAlgorithm = ebAlgType.GetXmlString();
				// SignedInfo is rebuilt for each attempt, after signatureMethodAlgorithm has been
				// set for that candidate.
				GenerateSignedInfo();
				try
				{
					byte[] signedInfoByteArg = Canonicalize(signedInfoElement);

					// The canonical SignedInfo is digested with this candidate's digest algorithm,
					// and only the digest is handed to Sign.
					byte[] hashValue = encryptionUtils.GetDigest(signedInfoByteArg, ebAlgType.GetDigestAlgorithm());
					signatureBytes = encryptionUtils.Sign(hashValue, null, 0, null);
					break;
				}
				catch (NoSuchAlgorithmException nsae)
				{
					// An unsupported algorithm moves on to the next candidate. Clearing the fields
					// marks that no candidate has succeeded yet.
					lastException = nsae;
					signDesArg = null;
					signatureMethodAlgorithm = null;
					continue;
				}
				catch (SignatureException ioe)
				{
					// Any other failure stops the loop at once and is reported with this
					// candidate's algorithm name.
					throw CreateException(signDesArg, ioe);
				}
				catch (InvalidKeyException ike)
				{
					throw CreateException(signDesArg, ike);
				}
				catch (EbEncryptionDeviceException ebede)
				{
					throw CreateException(signDesArg, ebede);
				}
				catch (EbEncryptionLoginFailedException ebele)
				{
					throw CreateException(signDesArg, ebele);
				}
				catch (Exception exception)
				{
					throw CreateException(signDesArg, exception);
				}
			}

			// Still null when every candidate was skipped or unsupported. With an empty algorithm
			// list, lastException is null as well.
			if (signDesArg == null)
			{
				throw CreateException("", lastException);
			}

			// SignedInfo is appended only once a signature exists, and SignatureValue and KeyInfo
			// follow it.
			signatureElement.AppendChild(signedInfoElement);

			GenerateSignatureValue(signatureBytes);
			signatureElement.AppendChild(signatureValueElement);
			GenerateKeyInfo();
			signatureElement.AppendChild(keyInfoElement);
			GenerateObject();
		}

		/// <summary>
		/// KeyInfoエレメントの生成。
		/// </summary>
		internal override void GenerateKeyInfo()
		{
			keyInfoElement = initDocument.CreateElement("KeyInfo", SignaturexmlNS);

			System.Xml.XmlElement keyValueElement = initDocument.CreateElement("KeyValue", SignaturexmlNS);
			System.Xml.XmlElement rSAKeyValueElement = initDocument.CreateElement("RSAKeyValue", SignaturexmlNS);
			System.Xml.XmlElement modulusElement = initDocument.CreateElement("Modulus", SignaturexmlNS);
			System.Xml.XmlElement exponentElement = initDocument.CreateElement("Exponent", SignaturexmlNS);
			rSAKeyValueElement.AppendChild(modulusElement);
			rSAKeyValueElement.AppendChild(exponentElement);
			keyValueElement.AppendChild(rSAKeyValueElement);

			// These X509 elements get no content in this method.
			System.Xml.XmlElement x509DataElement = initDocument.CreateElement("X509Data", SignaturexmlNS);
			System.Xml.XmlElement x509IssuerSerialElement = initDocument.CreateElement("X509IssuerSerial", SignaturexmlNS);
			System.Xml.XmlElement x509IssuerNameElement = initDocument.CreateElement("X509IssuerName", SignaturexmlNS);
			System.Xml.XmlElement x509IssuerSerialNumberElement = initDocument.CreateElement("X509IssuerSerialNumber", SignaturexmlNS);
			System.Xml.XmlElement x509SubjectNameElement = initDocument.CreateElement("X509SubjectName", SignaturexmlNS);
			System.Xml.XmlElement x509CertificateElement = initDocument.CreateElement("X509Certificate", SignaturexmlNS);
			x509IssuerSerialElement.AppendChild(x509IssuerNameElement);
			x509IssuerSerialElement.AppendChild(x509IssuerSerialNumberElement);
			x509DataElement.AppendChild(x509IssuerSerialElement);
			x509DataElement.AppendChild(x509SubjectNameElement);
			x509DataElement.AppendChild(x509CertificateElement);

			keyInfoElement.AppendChild(keyValueElement);
			keyInfoElement.AppendChild(x509DataElement);

			Org.BouncyCastle.Crypto.Parameters.RsaKeyParameters publicKey = ((EbAppletLocalEncryptionUtils)encryptionUtils).GetPublicKey();

			//Modulus
			string modulus = publicKey.Modulus.ToString();
			// BouncyCastle's BigInteger.ToString() gives decimal digits, so Modulus and Exponent
			// hold base-10 text.
			modulusElement.AppendChild(initDocument.CreateTextNode(modulus));
			//Exponent
			string exponent = publicKey.Exponent.ToString();
			exponentElement.AppendChild(initDocument.CreateTextNode(exponent));
		}
	}
}

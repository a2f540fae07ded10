using jp.@or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using log4net;
using System;
using System.IO;
using System.Net;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace jp.@or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// 暗号化ユーティリティの抽象クラスです。-[1.3-] 
	/// 
	/// @version 1.3.0<br>
	///             $Date: 2017/09/20 10:35:02 $<br>
	///             $Revision: 1.32 $
	/// </summary>
	public abstract class EbAbstractEncryptionUtils : EbEncryptionUtils
	{
		/// <summary>
		/// 暗号化ソフトクラスのクラスパス指定の環境変数キー値
		/// 
		/// デフォルト値 jp.or.telredor.ebidfw.common.utility.crypto.EbPKIVerifyCert -[1.2-]
		/// </summary>
		public static readonly string EnvironmentKeyNameVerifyCertClassName = "EbEncryptionUtils.VerifyCertClassName";
		internal static readonly string defaultCrlFileName = "CenterCA.crl"; // NOI18N - [1.4-]
		internal static readonly string defaultCertificateFileName = "CenterCA.cer"; // NOI18N - [1.4-]
		internal static readonly string defaultVeryfyCertClassName = "jp.or.telredor.ebidfw.common.utility.crypto.EbPKIVerifyCert"; // NOI18N - [1.2-]
		private static readonly string format = "yyyy/MM/dd HH:mm:ss.fff"; // NOI18N
		private static readonly string className = "EbAbstractEncryptionUtils"; // NOI18N
		private static readonly string subClassNameDefaultEncryptionUtils = "jp.or.telredor.ebidfw.common.utility.crypto.EbDefaultEncryptionUtils"; // NOI18N - [1.4-]
		private static readonly string subClassNameKeyEncryptionUtils = "jp.or.telredor.ebidfw.keymanager.server.EbKeyEncryptionUtils"; // NOI18N - [1.4-]
		private static readonly string subClassNameNttdEncryptionUtils = "jp.or.telredor.ebidfw.common.utility.crypto.EbNTTJNIEncryptionUtils"; // NOI18N - [1.4-]
		internal static readonly string desEde3 = "DESede3"; // NOI18N
		internal static readonly string aes = "aes/CBC/PKCS5Padding"; // NOI18N
		private static readonly string environmentKeyNameNttdCertHomePath = "EbNTTJNIEncryptionUtils.CaCertsHomePath"; // NOI18N - [1.4-]
		internal static readonly string environmentKeyNameEeCertificateCheckValidity = "EbEncryptionUtils.EECertCheckValidity"; // NOI18N - [1.5-]
		internal static readonly string environmentKeyNameEeCertCheckValidity = "EbDefaultEncryptionUtils.EECertCheckValidity"; // NOI18N - [1.4-]
		private static readonly string AlgolithmDesEde3EcbPkcs5Padding = "DESede/ECB/PKCS5Padding"; // NOI18N - [1.5-]
		private static readonly string AlgorithmAesCbcPkcs5Padding = "AES/CBC/PKCS5Padding"; // NOI18N - [1.5-]
		/// <summary>
		/// On unless LoadProperties reads false from the environment.
		/// </summary>
		internal bool isEECertificateCheckValidity = true;
		internal EbAlgorithmUtils algorithmUtils;
		internal EbMultiTrustProperties certsProperties;
		internal EbMultiTrustProperties crlsProperties;
		internal Org.BouncyCastle.Security.SecureRandom random;
		internal string verifyCertClassName;
		internal EbVerifyCert verifyCert;
		internal string myClassName;
		internal bool isDebugOn;
		internal bool isDebugTrace;
		internal bool isDebugPrint;
		internal bool isDebugDetail;
		private TripleDESCryptoServiceProvider tripleDes;
		private AesCryptoServiceProvider aesCrypto;
		/// <summary>
		/// Always null; passed as the date to mean a check at the current time.
		/// </summary>
		private DateTime? nullDateTime;
		/// <summary>
		/// LoadProperties is virtual and runs before algorithmUtils and the providers are set, and
		/// before any subclass constructor body, so an override must not rely on them.
		/// </summary>
		public EbAbstractEncryptionUtils()
		{
			LoadProperties();
			algorithmUtils = new EbAlgorithmUtils();
			tripleDes = new TripleDESCryptoServiceProvider();
			aesCrypto = new AesCryptoServiceProvider();
			nullDateTime = null;
		}
		/// <summary>
		/// ユーティリティプロパティをロードする。
		/// </summary>
		internal virtual void LoadProperties()
		{
			string methodName = "LoadProperties()"; // NOI18N
			// This is the runtime type name, not this class's, so the subclass name checks in
			// LoadProperties and LoadIssuerCertChain match the concrete class.
			this.myClassName = GetType().FullName;
			EbEncryptionEnvironment env = EbEncryptionEnvironment.GetInstance(className);
			this.isDebugOn = env.IsDebugOn();
			this.isDebugTrace = env.IsDebugTrace();
			this.isDebugPrint = env.IsDebugPrint();
			this.isDebugDetail = env.IsDebugDetail();
			this.verifyCertClassName = env.GetEnvironmentDirect(EnvironmentKeyNameVerifyCertClassName, defaultVeryfyCertClassName);
			{
				string keyRef = environmentKeyNameEeCertificateCheckValidity;
				string test = env.GetEnvironmentDirect(keyRef, "");
				// A blank or missing value for the generic key falls through to the fallback
				// below. A non-blank value must parse as true or false, or bool.Parse throws
				// FormatException.
				if (!test.Trim().Length.Equals(0))
				{
					this.isEECertificateCheckValidity = bool.Parse(test);
				}
				else
				{
					// Only the two listed subclasses switch to the older per-class key; for any
					// other class the generic key is read again.
					if (myClassName.Equals(subClassNameDefaultEncryptionUtils) || myClassName.Equals(subClassNameKeyEncryptionUtils))
					{
						keyRef = environmentKeyNameEeCertCheckValidity;
					}
					// The default handed over is the field's current value as text, true unless a
					// subclass changed it first.
					this.isEECertificateCheckValidity = bool.Parse(env.GetEnvironmentDirect(keyRef, this.isEECertificateCheckValidity.ToString()));
				}
			}
			if (isDebugPrint)
			{
				this.Debug(methodName, "myClassName=" + myClassName); // NOI18N
			}
			if (isDebugPrint)
			{
				this.Debug(methodName, "isEECertificateCheckValidity=" + isEECertificateCheckValidity.ToString()); // NOI18N
			}
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] GetDigest(byte[] argDataBytes, string argAlgorithm)
		{
			byte[] result = null;
			try
			{
				// Any failure, whether an unknown algorithm name or null data, is rethrown as
				// NoSuchAlgorithmException carrying only the message.
				IDigest digest = DigestUtilities.GetDigest(argAlgorithm);
				digest.BlockUpdate(argDataBytes, 0, argDataBytes.Length);
            
				// The buffer takes the digest's own output size, e.g. 32 bytes for SHA-256.
				result = new byte[digest.GetDigestSize()];
				digest.DoFinal(result, 0);
			}
			catch (Exception e)
			{
				throw new NoSuchAlgorithmException(e.Message);
			}
			return result;
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] Encrypt(byte[] argData, byte[] argKey, string argAlgorithm)
		{
			// Names are matched exactly and case-sensitively; DES-EDE3 is also what
			// CommonKey.GetAlgorithm reports for a 24-byte key. ECB needs no IV. Cipher failures
			// here propagate unwrapped, unlike the AES overload.
			if (argAlgorithm.Equals("DES-EDE3"))
			{
				string transformation = AlgolithmDesEde3EcbPkcs5Padding;
				IBufferedCipher cipher = CipherUtilities.GetCipher(transformation);

				// Initalize for encryption
				cipher.Init(true, new KeyParameter(argKey));

				byte[] result = cipher.DoFinal(argData);
				return result;
			}
			else
			{
			    if (argAlgorithm.Equals("RSA"))
			    {
			        // Cipher id name
			        string transformation = "RSA//PKCS1";
			        IBufferedCipher cipher = CipherUtilities.GetCipher(transformation);

			        // Convert from publicKey format
			        Asn1Sequence asn1 = (DerSequence) Asn1Object.FromByteArray(argKey);
			        DerInteger modulus = (DerInteger) asn1[0];
			        DerInteger exponent = (DerInteger) asn1[1];

			        RsaKeyParameters pubKey = new RsaKeyParameters(false, modulus.PositiveValue, exponent.PositiveValue);

			        // initialize cipher
			        cipher.Init(true, pubKey);

			        // PKCS#1 v1.5 padding limits the input to the modulus size minus 11 bytes,
			        // e.g. 245 bytes for a 2048-bit key; the output is always the modulus size.
			        byte[] padding = cipher.DoFinal(argData);
			        return padding;
			    }
			    else
					{
						throw new NoSuchAlgorithmException(argAlgorithm);
					}
			}
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] Encrypt(byte[] argData, byte[] argKey, byte[] argIV, string argAlgorithm)
		{
			// Only AES is accepted, in CBC mode with PKCS#5 padding. The key must be 16, 24 or 32
			// bytes and the IV 16 bytes; any failure, bad lengths included, is wrapped in
			// NoSuchAlgorithmException with the cause kept.
			if (!argAlgorithm.Equals("AES"))
			{
				throw new NoSuchAlgorithmException(argAlgorithm);
			}
			byte[] result = null;
			try
			{
				IBufferedCipher cipherEnc = CipherUtilities.GetCipher(AlgorithmAesCbcPkcs5Padding);
				ParametersWithIV piv = new ParametersWithIV(new KeyParameter(argKey), argIV);
				cipherEnc.Init(true, piv);
				// Output is padded up to the next 16-byte multiple, with a full block added when
				// already aligned: 20 bytes give 32, and 16 give 32.
				result = cipherEnc.DoFinal(argData);
			}
			catch (Exception e)
			{
				throw new NoSuchAlgorithmException(argAlgorithm, e);
			}
			return result;
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] Decrypt(byte[] argEncryptedData, byte[] argKey, string argAlgorithm)
		{
			if (argAlgorithm.Equals("DES-EDE3"))
			{
				string transformation = AlgolithmDesEde3EcbPkcs5Padding;
				IBufferedCipher cipher = CipherUtilities.GetCipher(transformation);
				// Initalize for decryption
				cipher.Init(false, new KeyParameter(argKey));

				byte[] result = cipher.DoFinal(argEncryptedData);
				return result;
			}
			else
			{
			    if (argAlgorithm.Equals("RSA"))
			    {
			        // Cipher id name
			        string transformation = "RSA//PKCS1";
			        IBufferedCipher cipher = CipherUtilities.GetCipher(transformation);

			        // argKey must follow the PKCS#1 RSAPrivateKey layout: version, modulus, public
			        // exponent, private exponent and so on, hence indexes 1 and 3. Only the
			        // modulus and private exponent are used, so the CRT values are ignored.
			        Asn1Sequence privateKey = (DerSequence) Asn1Object.FromByteArray(argKey);
			        DerInteger modulus = (DerInteger) privateKey[1];
			        DerInteger privateExponent = (DerInteger) privateKey[3];

			        RsaKeyParameters privKey = new RsaKeyParameters(true, modulus.PositiveValue, privateExponent.PositiveValue);

			        cipher.Init(false, privKey);

			        byte[] decrypted = cipher.DoFinal(argEncryptedData);

			        return decrypted;
			    }
			    else
					{
						throw new NoSuchAlgorithmException(argAlgorithm);
					}
			}
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] Decrypt(byte[] argEncryptedData, byte[] argKey, byte[] argIV, string argAlgorithm)
		{
			if (!argAlgorithm.Equals("AES"))
			{
				throw new NoSuchAlgorithmException(argAlgorithm);
			}
			byte[] result = null;
			try
			{
				IBufferedCipher cipherDec = CipherUtilities.GetCipher(AlgorithmAesCbcPkcs5Padding);
				ParametersWithIV pivd = new ParametersWithIV(new KeyParameter(argKey), argIV);
				cipherDec.Init(false, pivd);
				// Padding is checked on the final block, so a wrong key or IV usually surfaces
				// here, wrapped like any other failure.
				result = cipherDec.DoFinal(argEncryptedData);
			}
			catch (Exception e)
			{
				throw new NoSuchAlgorithmException(argAlgorithm, e);
			}
			return result;
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] GetSymmetricKey(string argSecretAlgorithm)
		{
			// Size 0 means the generator's default strength.
			return this.GetSymmetricKey(argSecretAlgorithm, 0);
		}
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] GetSymmetricKey(string argSecretAlgorithm, int argKeySize)
		{
			if (argSecretAlgorithm.Equals("DES-EDE3"))
			{
				// Maps the public name to the name GeneratorUtilities is asked for.
				argSecretAlgorithm = desEde3;
			}
			CipherKeyGenerator generator = GeneratorUtilities.GetKeyGenerator(argSecretAlgorithm); // [1.2-]
			KeyGenerationParameters genParam = null;
            
			// The PRNG is created on first use and kept for the life of this instance. The first
			// entry of the PRNG list that instantiates wins, and if every entry fails, the last
			// failure is rethrown.
			if (random == null)
			{
				string algorithmName = null;
				int keyStrength = 0;
				Exception ex = null;
				foreach (EbAlgorithmDefine define in algorithmUtils.GetPrngAlgorithmList())
				{
					try
					{
						algorithmName = define.GetAlgorithm();
						keyStrength = define.GetKeyLength();
						random = Org.BouncyCastle.Security.SecureRandom.GetInstance(algorithmName);
						break;
					}
					catch (Exception e)
					{
						ex = e;
						algorithmName = null;
						keyStrength = 0;
					}
				}
				if (algorithmName == null)
				{
					throw ex;
				}
				// Seeds once, with keyStrength bytes from GenerateSeed; the define's key length
				// doubles as a seed byte count here.
				random.SetSeed(random.GenerateSeed(keyStrength));
			}
            
			int strength = argKeySize;
			// Strength is in bits, e.g. 128 for a 16-byte AES key.
			if (strength == 0)
			{
				strength = generator.DefaultStrength;
			}
			genParam = new KeyGenerationParameters(random, strength);
			generator.Init(genParam);
			return generator.GenerateKey();
		}
		internal virtual byte[] Sign(byte[] argData, RsaKeyParameters argPrivateKey, string argAlgorithm)
		{
			// argAlgorithm is a BouncyCastle signer name such as SHA256withRSA.
			ISigner signer = SignerUtilities.GetSigner(argAlgorithm);
            
			signer.Init(true, argPrivateKey);
			signer.BlockUpdate(argData, 0, argData.Length);
			return signer.GenerateSignature();
		}
		/// <summary>
		/// Public key, Digital signature, and Algorithm are verified.
		/// 
		/// @param argData Data that signature handling was done.
		/// @param argSignedData Data that signature handling was done
		/// @param argAlgorithm Digest algorithm
		/// @param argSenderCert Sender's certificate
		/// @return True is returned if it is valid
		/// @throws EbEncryptionInvalidException If it is not valid
		/// @throws EbEncryptionNoSuchAlgorithmException 
		/// </summary>
		public virtual bool Verify(byte[] argData, byte[] argSignedData, string argAlgorithm, byte[] argSenderCert)
		{
			// GetPublicKey yields the raw key bytes, which for an RSA certificate are the modulus
			// and exponent SEQUENCE; other key types fail the casts. A mismatching signature
			// returns false rather than throwing.
			DerSequence pki = (DerSequence) Asn1Object.FromByteArray(new X509Certificate2(argSenderCert).GetPublicKey());
			DerInteger modulus = (DerInteger) pki[0];
			DerInteger exponent = (DerInteger) pki[1];
            
			RsaKeyParameters pubKey = new RsaKeyParameters(false, modulus.PositiveValue, exponent.PositiveValue);
            
			ISigner signer = SignerUtilities.GetSigner(argAlgorithm);
            
			signer.Init(false, pubKey);
			signer.BlockUpdate(argData, 0, argData.Length);
            
			return signer.VerifySignature(argSignedData);
		}
		/// <summary>
		/// Revocation is confirmed with the certificate revocation information.
		/// 
		/// @param argCert Sender's certificate
		/// @return True is returned if it is not revoked
		/// @throws EbEncryptionInvalidException If it is not valid
		/// @throws EbEncryptionCRLException 
		/// @throws EbEncryptionSignedCertExpiredException If the certificate is overdue -[1.3-]
		/// @throws EbEncryptionCertificateNotYetValidException If the certificate is not yet valid -[1.3-]
		/// @throws EbEncryptionSignedCRLExpiredException If the revocation certificate is overdue -[1.3-]
		/// @throws EbEncryptionCRLNotYetValidException If the revocation certificate is not yet valid -[1.3-]
		/// </summary>
		public virtual bool VerifyCert(byte[] argCert)
		{
			// Uses the configured chain and the CRL file in the user profile, checked at the
			// current time.
			EbCertChain chain = LoadIssuerCertChain(argCert);
			X509Crl crl = LoadCRL();
			return this.VerifyCert(argCert, chain, crl, nullDateTime);
		}
		/// <summary>
		/// Revocation is confirmed with the certificate revocation information.
		/// 
		/// @param argCert Certificates to verify
		/// @return True is returned if it is not revoked
		/// @throws EbEncryptionInvalidException If it is not valid
		/// @throws EbEncryptionCRLException 
		/// @throws EbEncryptionSignedCertExpiredException If the certificate is overdue -[1.3-]
		/// @throws EbEncryptionCertificateNotYetValidException If the certificate is not yet valid -[1.3-]
		/// @throws EbEncryptionSignedCRLExpiredException If the revocation certificate is overdue -[1.3-]
		/// @throws EbEncryptionCRLNotYetValidException If the revocation certificate is not yet valid -[1.3-]
		/// </summary>
		public virtual bool VerifyCert(byte[] argCert, string argUrlPoint)
		{
			X509Certificate2 tmpCert = new X509Certificate2(argCert);

			// End-entity validity is checked first, and only when enabled, before any chain or
			// revocation work.
			if (isEECertificateCheckValidity)
			{
				new EbX509Certificate(tmpCert).CheckValidity();
			}

			// A null or blank CRL URL selects the pluggable verifier; any other value goes to the
			// multi-trust path, which loads the CRL from it.
			if (argUrlPoint == null || argUrlPoint.Trim().Length.Equals(0))
			{
				// The verifier is created once by reflection and cached. If loading or creating it
				// fails, the error is logged and VerifyCertLDAP runs, which always throws;
				// verifyCert stays null, so the next call tries again.
				if (verifyCert == null)
				{
					try
					{
						// Type.GetType resolves a name that is not assembly-qualified only in the
						// calling assembly or mscorlib, and returns null when it is not found;
						// CreateInstance then throws into the catch below.
						Type c = Type.GetType(verifyCertClassName);
						verifyCert = (EbVerifyCert)Activator.CreateInstance(c);
					}
					catch (Exception)
					{
						LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Error(MethodBase.GetCurrentMethod().DeclaringType.Name + "#verifyCert(X509Certificate,string) warning:" + verifyCertClassName + " not found.");
						return VerifyCertLDAP(argCert);
					}
				}
				return verifyCert.VerifyCert(tmpCert);
			}
			else
			{
				return VerifyCertMultiTrust(argCert, argUrlPoint);
			}

        }
		/// <summary>
		/// Revocation is confirmed with the certificate revocation information.
		/// 
		/// @param argCert Certificates to verify
		/// @param argUrlPoint CRLs URL
		/// @return True is returned if it is not revoked
		/// @throws EbEncryptionInvalidException If it is not valid
		/// @throws EbEncryptionCRLException 
		/// @throws EbEncryptionSignedCertExpiredException If the certificate is overdue -[1.3-]
		/// @throws EbEncryptionCertificateNotYetValidException If the certificate is not yet valid -[1.3-]
		/// @throws EbEncryptionSignedCRLExpiredException If the revocation certificate is overdue -[1.3-]
		/// @throws EbEncryptionCRLNotYetValidException If the revocation certificate is not yet valid -[1.3-]
		/// </summary>
		internal virtual bool VerifyCertMultiTrust(byte[] argCert, string argUrlPoint)
		{
			X509Crl crl = LoadCertificateRevocationList(argUrlPoint);
			EbCertChain chain = LoadIssuerCertChain(argCert);
			return VerifyCertificate(argCert, chain, crl, nullDateTime);
		}
		/// <summary>
		/// Load the parent certificate certificate chain from the source certificate.
		/// 
		/// @param argCert Source certificate
		/// @return Certificate chain parent certificate certificate
		/// @throws EbEncryptionInvalidException Issuer certificate acquisition failure
		/// </summary>
		internal virtual EbCertChain LoadIssuerCertChain(byte[] argCert)
		{
			X509Certificate2 tmpCert = new X509Certificate2(argCert);
			if (certsProperties == null)
			{
				certsProperties = EbMultiTrustProperties.GetInstance(EbMultiTrustProperties.Certs);
			}
            
			if (myClassName.Equals(subClassNameNttdEncryptionUtils))
			{
				return certsProperties.LoadCertChain(tmpCert, environmentKeyNameNttdCertHomePath, EbMultiTrustProperties.UserHome);
			}
			else
			{
				return certsProperties.LoadCertChain(tmpCert);
			}

		}
		/// <summary>
		/// Load the certificate revocation list from the URI.
		/// 
		/// @param argUri Certificate revocation list URI
		/// @return Certificate Revocation list
		/// @throws EbEncryptionInvalidException Certificate revocation list acquisition failure
		/// </summary>
		internal virtual X509Crl LoadCertificateRevocationList(string argUri)
		{
			if (crlsProperties == null)
			{
				crlsProperties = EbMultiTrustProperties.GetInstance(EbMultiTrustProperties.Crls);
			}
			return crlsProperties.LoadCRL(argUri);
		}
		/// <summary>
		/// Verification of the certificate using the GPKI/LDAP is not supported.
		/// 
		/// @param argCert Certificates to verify
		/// @return Never returns; always throws.
		/// </summary>
		internal virtual bool VerifyCertLDAP(byte[] argCert)
		{
			throw new Exception("GPKI/LDAP is Unsupported"); // NOI18N
		}

		/// <summary>
		/// Confirm the certificate from the source certificate using the CertPath.
		/// 
		/// @param argCert Authenticate target certificate
		/// @param argIssuerCertChain Certificate chain Authenticate parent certificate
		/// @param argCRL Certificate revocation list
		/// @param argDate Authentication date, to use it at the time of certificate validation -[1.3-]
		/// @return All return true.
		/// @throws EbEncryptionInvalidException Error verifying certificates
		/// @throws EbEncryptionCRLException Revocation certificate revocation certificate has been revoked
		/// @throws EbEncryptionSignedCertExpiredException If the certificate is overdue -[1.3-]
		/// @throws EbEncryptionCertificateNotYetValidException If the certificate is not yet valid -[1.3-]
		/// @throws EbEncryptionSignedCRLExpiredException If the revocation certificate is overdue -[1.3-]
		/// @throws EbEncryptionCRLNotYetValidException If the revocation certificate is not yet valid -[1.4-]
		/// @since 1.1-[1.1-]-[1.3-]
		/// </summary>
		internal virtual bool VerifyCertificate(byte[] argCert, EbCertChain argIssuerCertChain, X509Crl argCRL, DateTime? argDate)
		{
			X509Certificate2 tmpCert = new X509Certificate2(argCert);
			EbCertChainVerifier x509Veri = EbCertChainVerifier.GetInstance(argIssuerCertChain);
            
			// Both the certificate and the CRL must chain to a verified issuer before any date or
			// signature check.
			X509Certificate2 tmpCertClasspath = x509Veri.GetVerifiedIssuerCert(tmpCert, false); // 1.6-
			X509Certificate2 tmpCrlClasspath = x509Veri.GetVerifiedIssuerCert(argCRL, false); // 1.6-
            
			Org.BouncyCastle.X509.X509Certificate bcertCertificate = new Org.BouncyCastle.X509.X509Certificate(X509CertificateStructure.GetInstance(argCert));
			//証明書の有効期限を検証する。 -[1.3-]
			// 日付の指定がない場合！
			if (argDate == null)
			{
				// The date check applies to the issuer certificate returned above; a null argDate
				// means the current time.
				new EbX509Certificate(tmpCertClasspath).CheckValidity();
			}
			else
			{
				DateTime argNow = (DateTime)argDate;
				new EbX509Certificate(tmpCertClasspath).CheckValidity(argNow);
			}

			//証明書失効リストの有効期限を検証する。-[1.3-]
			// 日付の指定がない場合！
			if (argDate == null)
			{
				// Same check for the certificate that issued the CRL.
				new EbX509Certificate(tmpCrlClasspath).CheckValidity();
			}
			else
			{
				DateTime argNow = (DateTime)argDate;
				new EbX509Certificate(tmpCrlClasspath).CheckValidity(argNow);
			}

			
			// 証明書の署名を検証する。
			new EbX509Certificate(argCert).Verify(tmpCertClasspath.PublicKey);
			// With no CRL, a valid signature alone is accepted and revocation is not checked.
			if (argCRL == null)
			{
				return true;
			}

			string sigAlgOID = tmpCrlClasspath.SignatureAlgorithm.Value;
			PublicKey publicKey = tmpCrlClasspath.PublicKey; // 1.6-
			// Key size is the modulus byte count times 8, e.g. a 256-byte modulus gives 2048 bits.
			int bitLength = new System.Collections.BitArray(tmpCrlClasspath.GetRSAPublicKey().ExportParameters(false).Modulus).Length;
			// The CRL issuer's signature algorithm and key size are vetted before its signature on
			// the CRL is checked.
			algorithmUtils.ValidateVerifyCertByOid(sigAlgOID, bitLength);
			new EbX509CRL(argCRL).Verify(publicKey);
			// Revocation throws instead of returning false, so callers only ever see true or an
			// exception.
			if (argCRL.IsRevoked(bcertCertificate))
			{
				throw new EbEncryptionCRLException("argCRL.isRevoked(argCert) == true");
			}
			return true;
		}
		/// <summary>
		/// 引数のデータを認証する。 -[1.2-]
		/// 
		/// @param argCert 認証対象証明書
		/// @param argIssuerCertChain 認証用親証明書列
		/// @param argCRL 認証用証明書失効情報
		/// @param argDate 認証日時 -[1.3-]
		/// @return true (認証している場合)
		/// @throws EbEncryptionInvalidException 認証エラーの場合 -[1.2-]
		/// @throws EbEncryptionCRLException 失効している場合 -[1.2-]
		/// @throws EbEncryptionSignedCertExpiredException 証明書の有効期限が切れている場合 -[1.3-]
		/// @throws EbEncryptionCertificateNotYetValidException 証明書がまだ有効でない場合 -[1.3-]
		/// @throws EbEncryptionSignedCRLExpiredException 失効証明書の有効期限が切れている場合 -[1.3-]
		/// @throws EbEncryptionCRLNotYetValidException 失効証明書がまだ有効でない場合 -[1.4-]
		/// </summary>
		internal virtual bool VerifyCert(byte[] argCert, EbCertChain argIssuerCertChain, X509Crl argCRL, DateTime? argDate)
		{
			return VerifyCertificate(argCert, argIssuerCertChain, argCRL, argDate); // [1.6-]
		}
		internal virtual string GetIssuerCertPath()
		{
			// Built by string concatenation, unlike GetCRLPath, which goes through Uri; both point
			// at a file directly under the user profile folder.
			string certpath = "file:///" + Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar + defaultCertificateFileName;
			return certpath;
		}
		internal virtual string GetCRLPath()
		{
			string certpath = new Uri(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar + defaultCrlFileName).AbsoluteUri;
			return certpath;
		}
		internal virtual X509Certificate2 LoadIssuerCert()
		{
			return this.LoadIssuerCert(GetIssuerCertPath());
		}
		internal virtual X509Certificate2 LoadIssuerCert(X509Certificate2 argCert)
		{
			if (certsProperties == null)
			{
				certsProperties = EbMultiTrustProperties.GetInstance(EbMultiTrustProperties.Certs);
			}
            
			string url = certsProperties.GetUri(argCert);
			try
			{
				// A value the Url constructor rejects is taken as a file name relative to the user
				// profile folder.
				new System.Security.Policy.Url(url);
			}
			catch (Exception)
			{
				string certpath = "file:///" + Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + Path.DirectorySeparatorChar;
				url = certpath + url;
			}
            
			return this.LoadIssuerCert(url);
		}
		internal virtual X509Certificate2 LoadIssuerCert(string argUrl)
		{
			Uri url = null;
			try
			{
				url = new Uri(argUrl);
			}
			catch (Exception e)
			{
				throw new FileNotFoundException(e.Message);
			}
			try
			{
				byte[] cert;
				// File URIs are read from disk and any other scheme is downloaded with WebClient.
				// Only IOException is wrapped; a WebException from the download is not an
				// IOException and propagates as is.
				if (url.Scheme.Equals("file"))
				{
					cert = File.ReadAllBytes(url.LocalPath);
				}
				else
				{
					cert = new WebClient().DownloadData(url);
				}
				return new X509Certificate2(cert);
			}
			catch (IOException e)
			{
				throw new EbEncryptionException(argUrl, e);
			}
		}
		internal virtual X509Crl LoadCRL()
		{
			return this.LoadCRL(GetCRLPath());
		}
		internal virtual X509Crl LoadCRL(string argUrl)
		{
			Uri url = null;
			try
			{
				url = new Uri(argUrl);
			}
			catch (Exception e)
			{
				throw new FileNotFoundException(e.Message);
			}
			byte[] crl = null;
			try
			{
				if (url.Scheme.Equals("file"))
				{
					crl = File.ReadAllBytes(url.LocalPath);
				}
				else
				{
					crl = new WebClient().DownloadData(url);
				}
				// Parsed with BouncyCastle so that VerifyCertificate can test it with IsRevoked.
				return new X509CrlParser().ReadCrl(crl);
			}
			catch (IOException e)
			{
				throw new EbEncryptionException(argUrl, e);
			}
		}
		/// <summary>
		/// Generates a new instance of the X509 public key certificate from the specified byte array.
		/// 
		/// @param argCertificate Certificate data
		/// @return X509 public key certificate instance
		/// </summary>
		internal virtual X509Certificate2 GenerateCertificate(byte[] argCertificate)
		{
			return new X509Certificate2(argCertificate);
		}
		/// <summary>
		/// Load the certificate file and restore into the byte array.
		/// 
		/// @param argUrl Certificate file URL
		/// @return Byte array repository for certificate file
		/// </summary>
		internal virtual byte[] Load(string argUrl)
		{
			FileStream fis;
			// argUrl is opened as a local file path, not as a URL.
			fis = File.OpenRead(argUrl);
			byte[] bytes = new byte[(int) fis.Length];
			fis.Read(bytes, 0, bytes.Length);
			return bytes;
		}
		/// <summary>
		/// Debugging.
		/// 
		/// @param argMethod Method name
		/// @param argMessage Debug message
		/// </summary>
		internal virtual void Debug(string argMethod, string argMessage)
		{
			// Everything is dropped unless debug is on, whatever isDebugPrint says at the call
			// site.
			if (!isDebugOn)
			{
				return;
			}
			// Timestamps carry milliseconds, in the format set above.
			LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType).Debug(DateTime.Now.ToString(format) + " " + className + " " + argMethod + " " + argMessage); // NOI18N
		}
		/// <summary>{@inheritDoc}</summary>
		public abstract byte[] Sign(byte[] argData, string argPin, int argSlot, string argAlgorithm);
		/// <summary>{@inheritDoc}</summary>
		public abstract byte[] GetCertificate(string argPin, int argSlot);
		/// <summary>{@inheritDoc}</summary>
		public abstract int GetVersion();
		/// <summary>{@inheritDoc}-[1.2-] </summary>
		public virtual byte[] RestoreSymmetricKey(byte[] argDataBytes, string argAlgorithm)
		{
			// The base returns the same array it was given; subclasses may override this to
			// transform it.
			return argDataBytes;
		}
	}
}

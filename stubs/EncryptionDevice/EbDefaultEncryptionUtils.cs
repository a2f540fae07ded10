// Stand-in for the IC-card device (the card maker's EbDefaultEncryptionUtils, not in these files).
// The card's part is done for real with a software key: the card is a PKCS#12 file named by the
// setting "EbDefaultEncryptionUtils.Pkcs12File" in ebid.properties, opened with the PIN the caller
// gives. Digest, encryption, verification and certificate checks stay the library's own code
// (EbAbstractEncryptionUtils).
using System;
using System.IO;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// ICカードの代わりに PKCS#12 ファイルの鍵で署名し、その証明書を返す暗号化ユーティリティです。
	/// </summary>
	public class EbDefaultEncryptionUtils : EbAbstractEncryptionUtils
	{
		/// <summary>
		/// PKCS#12 ファイルのパスを指定する環境変数キー値（"EbDefaultEncryptionUtils." に続くキー）
		/// </summary>
		public static readonly string EnvironmentKeyNamePkcs12File = "Pkcs12File";

		/// <summary>{@inheritDoc}</summary>
		public override byte[] Sign(byte[] argData, string argPin, int argSlot, string argAlgorithm)
		{
			AsymmetricKeyParameter privateKey = OpenCard(argPin, out Pkcs12Store store, out string alias);
			ISigner signer;
			try
			{
				signer = SignerUtilities.GetSigner(argAlgorithm);
			}
			catch (SecurityUtilityException e)
			{
				throw new NoSuchAlgorithmException(argAlgorithm, e);
			}
			signer.Init(true, privateKey);
			signer.BlockUpdate(argData, 0, argData.Length);
			return signer.GenerateSignature();
		}

		/// <summary>{@inheritDoc}</summary>
		public override byte[] GetCertificate(string argPin, int argSlot)
		{
			OpenCard(argPin, out Pkcs12Store store, out string alias);
			return store.GetCertificate(alias).Certificate.GetEncoded();
		}

		/// <summary>{@inheritDoc}</summary>
		public override int GetVersion()
		{
			return 1;
		}

		/// <summary>
		/// カード（PKCS#12 ファイル）を PIN で開き、秘密鍵を返します。
		/// </summary>
		private AsymmetricKeyParameter OpenCard(string argPin, out Pkcs12Store argStore, out string argAlias)
		{
			string fileName = EbEncryptionEnvironment.GetInstance("EbDefaultEncryptionUtils").GetEnvironment(EnvironmentKeyNamePkcs12File, "");
			if (!File.Exists(fileName))
			{
				throw new EbEncryptionDeviceException("card not found: " + fileName);
			}
			try
			{
				using (FileStream stream = File.OpenRead(fileName))
				{
					argStore = new Pkcs12Store(stream, (argPin ?? "").ToCharArray());
				}
			}
			catch (IOException e)
			{
				throw new EbEncryptionLoginFailedException("login failed", e);
			}
			foreach (string alias in argStore.Aliases)
			{
				if (argStore.IsKeyEntry(alias))
				{
					argAlias = alias;
					return argStore.GetKey(alias).Key;
				}
			}
			throw new EbEncryptionDeviceException("no key on the card: " + fileName);
		}
	}
}

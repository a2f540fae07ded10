/*
 * Keeps an RSA key pair in memory, created with Bouncy Castle, and signs and verifies data with
 * it. LoadProperties reads the key algorithm, key length, signature algorithm and random-generator
 * name from the applet-local-sign resource. It falls back to RSA, 2048, SHA256withRSA and
 * SHA256PRNG for keys that are absent or empty. GenerateKeyPair reads those settings, so they must
 * be set first, and Sign refuses to run until a key pair exists. The certificate and provider-name
 * accessors return null.
 */
using System.Collections.Generic;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Asn1.Utilities;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using jp.or.telredor.ebidfw.common.exception;
using jp.or.telredor.ebidfw.common.utility.environment;
using System;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbAppletLocalEncryptionUtils:EbAbstractEncryptionUtils
    {
		/// <summary>
		/// 鍵設定ファイル名。
		/// </summary>
		private static readonly string PropertyFileName = "applet-local-sign";
		/// <summary>
		/// 公開鍵アルゴリズム取得キー。
		/// </summary>
		private static readonly string KeyPublicAlgorithm = "publicAlgorithm";
		/// <summary>
		/// 公開鍵算出データ長取得キー。
		/// </summary>
		private static readonly string KeyPublicKeyLength = "publicKeyLength";
		/// <summary>
		/// 署名アルゴリズム取取得キー。
		/// </summary>
		private static readonly string KeySignatureAlgorithm = "signatureAlgorithm";
		/// <summary>
		/// 擬似乱数アルゴリズム取取得キー。
		/// </summary>
		private static readonly string KeyPrngAlgorithm = "prngAlgorithm";

		/// <summary>
		/// 秘密鍵、公開鍵。
		/// </summary>
		internal AsymmetricCipherKeyPair keypair = null;

		/// <summary>
		/// 公開鍵。
		/// </summary>
		internal RsaKeyParameters publicKey = null;

		/// <summary>
		/// 鍵生成アルゴリズムが格納されたマップ。
		/// </summary>
		private Dictionary<string, string> keypairGenerateAlgorithmMap;

		/// <summary>
		/// 生成された公開鍵の暗号アルゴリズム。
		/// </summary>
		private string publicAlgorithm;

		/// <summary>
		/// 公開鍵の長さ(bit)。
		/// </summary>
		private int publicKeyLength;

		/// <summary>
		/// 署名アルゴリズム。
		/// </summary>
		private string signatureAlgorithm;

		/// <summary>
		/// 擬似乱数生成処理で使われるアルゴリズム。
		/// </summary>
		private string prngAlgorithm;

		/// <summary>
		/// コンストラクタ。
		/// </summary>
		public EbAppletLocalEncryptionUtils()
		{
		}

		/// <summary>
		/// 公開鍵の暗号アルゴリズムを取得する。
		/// </summary>
		/// <returns>公開鍵の暗号アルゴリズム</returns>
		public string GetPublicAlgorithm()
		{
			return publicAlgorithm;
		}

		/// <summary>
		/// 公開鍵の暗号アルゴリズムを設定する。
		/// </summary>
		/// <param name="publicAlgorithm">公開鍵の暗号アルゴリズム</param>
		public void SetPublicAlgorithm(string publicAlgorithm)
		{
			this.publicAlgorithm = publicAlgorithm;
		}

		/// <summary>
		/// 公開鍵の長さを取得する。
		/// </summary>
		/// <returns>公開鍵の長さ</returns>
		public int GetPublicKeyLength()
		{
			return publicKeyLength;
		}

		/// <summary>
		/// 公開鍵の長さを設定する。
		/// </summary>
		/// <param name="publicKeyLength">公開鍵の長さ</param>
		public void SetPublicKeyLength(int publicKeyLength)
		{
			this.publicKeyLength = publicKeyLength;
		}

		/// <summary>
		/// 公開鍵を取得する。
		/// </summary>
		/// <returns>公開鍵</returns>
		public RsaKeyParameters GetPublicKey()
		{
			return publicKey;
		}

		/// <summary>
		/// 公開鍵を設定する。
		/// </summary>
		/// <param name="publicKey">公開鍵</param>
		public void SetPublicKey(RsaKeyParameters publicKey)
		{
			this.publicKey = publicKey;
		}

		/// <summary>
		/// 署名アルゴリズムを取得する。
		/// </summary>
		/// <returns>署名アルゴリズム</returns>
		public string GetSignatureAlgorithm()
		{
			return signatureAlgorithm;
		}

		/// <summary>
		/// 署名アルゴリズムを設定する。
		/// </summary>
		/// <param name="signatureAlgorithm">署名アルゴリズム</param>
		public void SetSignatureAlgorithm(string signatureAlgorithm)
		{
			this.signatureAlgorithm = signatureAlgorithm;
		}

		/// <summary>
		/// 擬似乱数生成アルゴリズムを取得する。
		/// </summary>
		/// <returns>擬似乱数生成アルゴリズム</returns>
		public string GetPrngAlgorithm()
		{
			return prngAlgorithm;
		}

		/// <summary>
		/// 擬似乱数生成アルゴリズムを設定する。
		/// </summary>
		/// <param name="prngAlgorithm">擬似乱数生成アルゴリズム</param>
		public void SetPrngAlgorithm(string prngAlgorithm)
		{
			this.prngAlgorithm = prngAlgorithm;
		}

		/// <summary>
		/// security_provider取得メソッド。
		/// </summary>
		/// <returns>取得した結果security_provider</returns>
		internal string GetProviderName()
		{
			return null;
		}

		/// <summary>
		///  署名を行う。
		/// </summary>
		/// <param name="argPin">PIN番号</param>
		/// <param name="argSlot">スロット番号</param>
		/// <param name="argAlgorithm">署名アルゴリズム</param>
		/// <param name="argData">署名対象データ</param>
		/// <returns>署名値</returns>
		public override byte[] Sign(byte[] argData, string argPin, int argSlot, string argAlgorithm)
		{
			// Only the pair field is checked, so GenerateKeyPair must have run before signing.
			if (!ExistsKeyPair())
			{
				throw new SignatureException("keypair is not set");
			}
			// アルゴリズムが引数で渡されない場合、デフォルトの値を使用する。
			string signatureAlgorithm = this.signatureAlgorithm;

			// A null or empty argAlgorithm falls back to the configured signature algorithm, which
			// is SHA256withRSA unless the properties override it.
			if (argAlgorithm != null && argAlgorithm.Length > 0)
			{
				signatureAlgorithm = argAlgorithm;
			}
			// The private half is cast to RsaKeyParameters, the base type of Bouncy Castle's RSA
			// private keys, and passed with the chosen algorithm to the Sign overload that takes a
			// key.
			return Sign(argData, (RsaKeyParameters) keypair.Private, signatureAlgorithm);
		}

		/// <summary>
		/// 署名値の検証を行う。
		/// </summary>
		/// <param name="argData">署名検証対象データ</param>
		/// <param name="argSignedData">署名</param>
		/// <param name="argAlgorithm">アルゴリズム</param>
		/// <param name="argSenderPublicKey">送信者公開鍵</param>
		/// <returns>検証結果</returns>
		public bool Verify(byte[] argData, byte[] argSignedData, string argAlgorithm, RsaKeyParameters argSenderPublicKey)
		{

			bool result = false;

			try
			{
				// SignerUtilities resolves names such as SHA256withRSA. An unknown name, null data
				// or an unusable key throws, and each such exception is rewrapped as
				// NoSuchAlgorithmException carrying only its message. A signature that does not
				// match returns false instead.
				ISigner signer = SignerUtilities.GetSigner(argAlgorithm);
				signer.Init(false, argSenderPublicKey);
				signer.BlockUpdate(argData, 0, argData.Length);
				result = signer.VerifySignature(argSignedData);
			}
			catch (Exception e)
			{
				throw new NoSuchAlgorithmException(e.Message);
			}
			return result;
		}

		/// <summary>
		/// 鍵ペアの存在状態を確認する。
		/// </summary>
		/// <returns>鍵ペアが存在すればtrue、無ければfalseを返す</returns>
		public bool ExistsKeyPair()
		{
			// Unlike KeypairExists, this ignores publicKey, so the two can disagree after
			// SetPublicKey(null).
			return (keypair != null);
		}

		/// <summary>
		/// 証明書を取得する。
		/// </summary>
		/// <param name="argPin">PIN。</param>
		/// <returns>証明書。</returns>
		public override byte[] GetCertificate(string argPin, int argSlot)
		{
			// There is no certificate for a locally generated pair, so null is returned for any
			// PIN and slot.
			return null;
		}

		/// <summary>
		/// 鍵ペアを生成する。
		/// </summary>
		public void GenerateKeyPair()
		{
			// Uses the PRNG name and key length exactly as they stand, so LoadProperties or the
			// setters must run first; a null name or a zero length cannot produce a key.
			KeyGenerationParameters param = new KeyGenerationParameters(
					SecureRandom.GetInstance(GetPrngAlgorithm()),
					GetPublicKeyLength()
			);
			// The cast needs the configured public algorithm to name RSA, and any other generator
			// type throws InvalidCastException.
			RsaKeyPairGenerator kpGen = (RsaKeyPairGenerator)GeneratorUtilities
					.GetKeyPairGenerator(GetPublicAlgorithm());
			kpGen.Init(param);

			keypair = kpGen.GenerateKeyPair();
			// The public half is kept in its own field for GetPublicKey.
			publicKey = (RsaKeyParameters)keypair.Public;
		}

		/// <summary>
		/// 鍵ペアを消去する。
		/// </summary>
		public void ClearKeyPair()
		{
			// Both fields are cleared together so that ExistsKeyPair and KeypairExists agree
			// afterwards.
			keypair = null;
			publicKey = null;
		}

		/// <summary>
		/// 鍵ペアの存在状態を確認する。
		/// </summary>
		/// <returns>鍵ペアが存在すればtrue、無ければfalseを返す</returns>
		public bool KeypairExists()
		{
			return (keypair != null && publicKey != null);
		}

		/// <summary>
		/// バージョン情報を取得する。
		/// </summary>
		/// <returns>バージョン情報</returns>
		public override int GetVersion()
		{
			return 2;
		}

		/// <summary>
		/// プロパティファイルを読み込む。
		/// </summary>
		internal override void LoadProperties()
		{

			// The base settings load first, and this class then adds its own keys.
			base.LoadProperties();

			keypairGenerateAlgorithmMap = GetProperties(PropertyFileName);

			/*
			 * ====================
			 * サーバー鍵生成用アルゴリズム
			 * ====================
			 */
			publicAlgorithm = "RSA";
			// Each setting starts at its default and is replaced only when the key is present and
			// not exactly the empty string, so a value of spaces still replaces it.
			if (keypairGenerateAlgorithmMap.ContainsKey(KeyPublicAlgorithm) && !("").Equals(keypairGenerateAlgorithmMap[KeyPublicAlgorithm]))
			{
				SetPublicAlgorithm(keypairGenerateAlgorithmMap[KeyPublicAlgorithm]);
			}

			publicKeyLength = 2048;
			if (keypairGenerateAlgorithmMap.ContainsKey(KeyPublicKeyLength) && !("").Equals(keypairGenerateAlgorithmMap[KeyPublicKeyLength]))
			{
				// A non-numeric length throws FormatException from int.Parse.
				SetPublicKeyLength(int.Parse(keypairGenerateAlgorithmMap[KeyPublicKeyLength]));
			}

			signatureAlgorithm = "SHA256withRSA";
			if (keypairGenerateAlgorithmMap.ContainsKey(KeySignatureAlgorithm) && !("").Equals(keypairGenerateAlgorithmMap[KeySignatureAlgorithm]))
			{
				SetSignatureAlgorithm(keypairGenerateAlgorithmMap[KeySignatureAlgorithm]);
			}

			prngAlgorithm = "SHA256PRNG";
			if (keypairGenerateAlgorithmMap.ContainsKey(KeyPrngAlgorithm) && !("").Equals(keypairGenerateAlgorithmMap[KeyPrngAlgorithm]))
			{
				SetPrngAlgorithm(keypairGenerateAlgorithmMap[KeyPrngAlgorithm]);
			}
        }

		/// <summary>
		/// プロパティマップを取得する。
		/// </summary>
		/// <param name="argBaseName">リソースバンドル名</param>
		/// <returns>プロパティマップ</returns>
		private Dictionary<string, string> GetProperties(string argBaseName)
        {
			return new ResourceBundle(argBaseName).GetKeys();
        }
    }
}

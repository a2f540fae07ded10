/*
 * Hybrid encryption and signing on top of EbEncryptionUtils and EbAlgorithmUtils. InitEncrypt
 * stores the data and recipient public key and normally creates a symmetric key, trying the
 * configured secret algorithms in order. GetEncryptedData then encrypts the data with AES or
 * DES-EDE3, prefixing any IV, and GetEncryptedKeyInfo encrypts the symmetric key with the public
 * key, sized to the key length. RestoreEncryptedData reverses the data step by splitting off the
 * IV. SetPin and InitSign supply the inputs for GetSignedData. Verification here throws
 * NotSupportedException unless the caller skips it, and caught failures are wrapped through
 * CreateException.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Utilities.Encoders;
using Org.BouncyCastle.Utilities.IO;
using System.IO;
using Org.BouncyCastle.Asn1.Utilities;
using log4net;
using Org.BouncyCastle.Crypto.Parameters;
using jp.or.telredor.ebidfw.common.utility.crypto.x509extentions;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Asn1.Pkcs;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// デフォルトのCryptoメッセージ構文クラス。
    /// </summary>
    public class EbDefaultCryptoMessageSyntax : EbCryptoMessageSyntax
    {
        internal EbEncryptionUtils encryptionUtils;
        internal EbAlgorithmUtils algorithmUtils;

        /// <summary>
        /// Set by InitEncrypt. GetEncryptedData encrypts with secretKey, and GetEncryptedKeyInfo
        /// encrypts secretKey itself with publicKey.
        /// </summary>
        internal PublicKey publicKey;
        internal CommonKey secretKey;
        /// <summary>
        /// Plaintext to encrypt and data to sign, held by reference exactly as passed to
        /// InitEncrypt and InitSign.
        /// </summary>
        internal byte[] initEncryptData;
        internal byte[] initSignData;
        internal String pin;
        /// <summary>
        /// Passed with the PIN to the signing call. No method in this class assigns it, so it stays
        /// 0 unless set from within the assembly.
        /// </summary>
        internal int slotNo;
        internal bool useDefaultNamespace;
        /// <summary>
        /// When set, its algorithm name replaces the key's own name in RestoreEncryptedData; the
        /// key size still comes from the key.
        /// </summary>
        internal EbAlgorithmDefine decryptAlgorithmDefine;
        /// <summary>
        /// Record the definitions last chosen by GetEncryptedData and GetEncryptedKeyInfo.
        /// InitEncrypt clears both when it creates a new key.
        /// </summary>
        internal EbAlgorithmDefine encryptAlgorithmDefine;
        internal EbAlgorithmDefine publicEncryptAlgorithmDefine;
        /// <summary>
        /// コンストラクタ
        /// </summary>
        /// <param name="argEncryptionUtils">argEncryptionUtils</param>
        /// <param name="argAlgorithmUtils">算出に使うアルゴリズム名</param>
        public EbDefaultCryptoMessageSyntax(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils)
        {
            Init(argEncryptionUtils, argAlgorithmUtils);
        }

        internal void Init(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithm)
        {
            this.encryptionUtils = argEncryptionUtils;
            this.algorithmUtils = argAlgorithm;
        }

        /// <summary>
        /// PINコード（署名に使う証明書のパスワード）を設定する。
        /// </summary>
        /// <param name="argPin">PINコード</param>
        public void SetPin(string argPin)
        {
            this.pin = argPin;
        }

        /// <summary>
        /// 暗号化対象のデータ、公開鍵、デフォルトで共通鍵作成を設定する。
        /// </summary>
        /// <param name="argTargetData">暗号化対象データ</param>
        /// <param name="argPublicKey">公開鍵</param>
        public void InitEncrypt(byte[] argTargetData, PublicKey argPublicKey)
        {
            InitEncrypt(argTargetData, argPublicKey, true);

        }
        /// <summary>
        /// 暗号化対象のデータ、公開鍵、デフォルトで共通鍵作成を設定する。
        /// </summary>
        /// <param name="argTargetData">暗号化対象データ</param>
        /// <param name="argPublicKey">公開鍵</param>
        public void InitEncrypt(byte[] argTargetData, byte[] argPublicKey)
        {

            this.InitEncrypt(argTargetData, argPublicKey, true);
        }

        /// <summary>
        /// 暗号化対象のデータ、公開鍵、共通鍵作成フラグを設定する。
        /// </summary>
        /// <param name="argTargetData">暗号化対象データ</param>
        /// <param name="argPublicKey">公開鍵</param>
        /// <param name="argCreateSecretKey">共通鍵作成フラグ</param>
        public void InitEncrypt(byte[] argTargetData, PublicKey argPublicKey, bool argCreateSecretKey)
        {
            // Data and key are replaced even when no new secret key is made. With
            // argCreateSecretKey false, the previous secret key is therefore used with the new
            // inputs.
            this.initEncryptData = argTargetData;
            this.publicKey = argPublicKey;
            if (argCreateSecretKey)
            {
                List<EbAlgorithmDefine> wEncryptAlgorithmDefines = null;
                try
                {
                    // The list order is the preference order: the first algorithm that yields a
                    // key is used.
                    wEncryptAlgorithmDefines = this.algorithmUtils.GetSecretAlgorithmList();
                }
                catch (NoSuchAlgorithmException wNoSuchAlgorithmException)
                {
                    throw CreateException(null, wNoSuchAlgorithmException);
                }

                // Starts as a fresh exception so that an empty list still fails with a cause to
                // wrap. Each failed algorithm replaces it, so the thrown cause is the last
                // failure.
                NoSuchAlgorithmException wStoredException = new NoSuchAlgorithmException();
                String wBufAlg = null;
                foreach (EbAlgorithmDefine wAlgDefine in wEncryptAlgorithmDefines)
                {
                    try
                    {
                        wBufAlg = wAlgDefine.GetAlgorithm();
                        int wKeyLength = wAlgDefine.GetKeyLength();

                        // A key length of 0 calls the overload without a length; otherwise the
                        // definition's length is passed on.
                        if (wKeyLength == 0)
                        {
                            this.secretKey = new CommonKey(this.encryptionUtils.GetSymmetricKey(wBufAlg), wBufAlg);
                        }
                        else
                        {
                            this.secretKey = new CommonKey(this.encryptionUtils.GetSymmetricKey(wBufAlg, wKeyLength), wBufAlg);
                        }
                        // A new key invalidates the definitions recorded by earlier encrypt calls.
                        this.encryptAlgorithmDefine = null;
                        this.publicEncryptAlgorithmDefine = null;
                        return;
                    }
                    catch (NoSuchAlgorithmException wEx)
                    {
                        wStoredException = wEx;
                    }
                }
                throw CreateException(null, wStoredException);
            }
        }

        /// <summary>
        /// 暗号化対象のデータ、公開鍵、共通鍵作成フラグを設定する。
        /// </summary>
        /// <param name="argTargetData">暗号化対象データ</param>
        /// <param name="argPublicKey">公開鍵数値（DER encoded）</param>
        /// <param name="argCreateSecretKey">共通鍵作成フラグ</param>
        public void InitEncrypt(byte[] argTargetData, byte[] argPublicKey, bool argCreateSecretKey)
        {
            PublicKey wPublicKey = null;
            try
            {
                // Builds an RSA public key with DER NULL as its parameters and argPublicKey as its
                // key value, taken exactly as given.
                wPublicKey = new PublicKey(
                    new System.Security.Cryptography.Oid("RSA"),
                    new AsnEncodedData(DerNull.Instance.GetDerEncoded()),
                    new AsnEncodedData(argPublicKey));
            }
            catch (Exception wEx)
            {
                throw CreateException("" + argPublicKey, wEx);
            }
            InitEncrypt(argTargetData, wPublicKey, argCreateSecretKey);
        }

        /// <summary>
        /// デフォルトの方式で暗号化されたデータを返す。
        /// </summary>
        /// <returns>暗号化済對象データ</returns>
        public virtual byte[] GetEncryptedData()
        {
            // 共通鍵暗号方式のアルゴリズムをAES-128-CBCもしくは3DES-EDE3-CBCを採用しているのはeBXML-MSのガイドゆえ仕方なく固定してある。
            EbAlgorithmDefine wAlgorithmDefine = null;
            String wAlg = this.secretKey.GetAlgorithm();
            // The comparison is exact and case-sensitive. Only "AES" validates with the key's own
            // size in bits, so a 16-byte key gives 128. Any other algorithm name is validated as
            // DES-EDE3 with size 0.
            if (wAlg.Equals("AES"))
            {
                try
                {
                    wAlgorithmDefine = this.algorithmUtils.ValidateEncrypt(wAlg, (this.secretKey.GetEncoded().Length * 8));
                }
                catch (NoSuchAlgorithmException wEx)
                {
                    throw CreateException(null, wEx);
                }
            }
            else
            {
                try
                {
                    wAlgorithmDefine = this.algorithmUtils.ValidateEncrypt("DES-EDE3", 0);
                }
                catch (NoSuchAlgorithmException wEx)
                {
                    throw CreateException(null, wEx);
                }
            }

            this.encryptAlgorithmDefine = wAlgorithmDefine;

            String wBufAlg = wAlgorithmDefine.GetAlgorithm();
            byte[] wEncryptedData = null;
            try
            {
                // Definitions without an IV produce bare ciphertext. With an IV, the output is the
                // IV followed by the ciphertext, which is the layout RestoreEncryptedData splits
                // apart.
                if (wAlgorithmDefine.GetIvSize() == 0)
                {
                    wEncryptedData = this.encryptionUtils.Encrypt(this.initEncryptData, this.secretKey.GetEncoded(), wBufAlg);
                }
                else
                {
                    byte[] iv = EbAlgorithmUtils.CreateIV(this.initEncryptData, wAlgorithmDefine);

                    wEncryptedData = this.encryptionUtils.Encrypt(
                            this.initEncryptData, this.secretKey.GetEncoded(), iv, wBufAlg);

                    // Example: a 16-byte IV and 32 bytes of ciphertext give a 48-byte result whose
                    // first 16 bytes are the IV.
                    MemoryStream wWriter = new MemoryStream(iv.Length + wEncryptedData.Length);
                    wWriter.Write(iv, 0, iv.Length);

                    int i = 0;
                    while (i < wEncryptedData.Length)
                    {
                        wWriter.WriteByte(wEncryptedData[i++]);
                    }
                    wEncryptedData = wWriter.ToArray();
                }
            }
            catch (NoSuchAlgorithmException wExNoSu)
            {
                // Every failure in the encryption step is wrapped with the data, key and algorithm
                // in the message, including exception types other than the two named ones.
                throw CreateException("" + this.initEncryptData + "," + this.secretKey + "," + wBufAlg, wExNoSu);
            }
            catch (InvalidKeyException wExInvalidKey)
            {
                throw CreateException("" + this.initEncryptData + "," + this.secretKey + "," + wBufAlg, wExInvalidKey);
            }
            catch (Exception wEx)
            {
                throw CreateException("" + this.initEncryptData + "," + this.secretKey + "," + wBufAlg, wEx);
            }
            return wEncryptedData;
        }

        /// <summary>
        /// 共通鍵で暗号化されたデータを復号する。
        /// 暗号化データの先頭にIVが付いている場合は、それを取り出して復号に使う。
        /// </summary>
        /// <param name="argEncryptedData">暗号化されたデータ</param>
        /// <param name="argSecretKey">共通鍵</param>
        /// <returns>復号済みデータ</returns>
        public virtual byte[] RestoreEncryptedData(byte[] argEncryptedData, CommonKey argSecretKey)
        {
            EbAlgorithmDefine wEncryptAlgorithmDefine = null;
            String wAlg = null;
            // An algorithm preset in decryptAlgorithmDefine takes precedence over the key's own
            // algorithm name.
            if (this.decryptAlgorithmDefine == null)
            {
                wAlg = argSecretKey.GetAlgorithm();
            }
            else
            {
                wAlg = this.decryptAlgorithmDefine.GetAlgorithm();
            }
            // Same choice as GetEncryptedData: an exact "AES" validates with the key size in bits,
            // and anything else validates as DES-EDE3.
            if (wAlg.Equals("AES"))
            {
                try
                {
                    wEncryptAlgorithmDefine = this.algorithmUtils.ValidateDecrypt(wAlg, (argSecretKey.GetEncoded().Length * 8));
                }
                catch (NoSuchAlgorithmException wEx)
                {
                    throw CreateException(null, wEx);
                }
            }
            else
            {
                try
                {
                    wEncryptAlgorithmDefine = this.algorithmUtils.ValidateDecrypt("DES-EDE3", 0);
                }
                catch (NoSuchAlgorithmException wEx)
                {
                    throw CreateException(null, wEx);
                }
            }

            String wBufDecAlg = wEncryptAlgorithmDefine.GetAlgorithm();

            int wIvSize = wEncryptAlgorithmDefine.GetIvSize();
            byte[] wDecryptedData = null;
            try
            {
                if (wIvSize == 0)
                {
                    wDecryptedData = this.encryptionUtils.Decrypt(argEncryptedData, argSecretKey.GetEncoded(), wBufDecAlg);
                }
                else
                {

                    // The first IV-size bytes are the IV and the rest is ciphertext. With a
                    // 16-byte IV, a 48-byte input splits into bytes 0–15 and a 32-byte ciphertext.
                    // Input shorter than the IV makes the copy throw, and the catch-all below
                    // wraps that exception.
                    byte[] wIv = new byte[wIvSize];
                    System.Array.Copy(argEncryptedData, 0, wIv, 0, wIvSize);
                    byte[] wEncryptedData = new byte[argEncryptedData.Length - wIvSize];
                    System.Array.Copy(argEncryptedData, wIvSize, wEncryptedData, 0, (argEncryptedData.Length - wIvSize));

                    wDecryptedData = this.encryptionUtils.Decrypt(wEncryptedData, argSecretKey.GetEncoded(), wIv, wBufDecAlg);

                }
            }
            catch (NoSuchAlgorithmException wExNoSu)
            {
                throw CreateException("" + argEncryptedData + "," + argSecretKey + "," + wBufDecAlg, wExNoSu);
            }
            catch (InvalidKeyException wExInvalidKey)
            {
                throw CreateException("" + argEncryptedData + "," + argSecretKey + "," + wBufDecAlg, wExInvalidKey);
            }
            catch (Exception wEx)
            {
                throw CreateException("" + argEncryptedData + "," + argSecretKey + "," + wBufDecAlg, wEx);
            }
            return wDecryptedData;
        }


 /// <summary>
        /// デフォルトの方式で暗号化された共通鍵を返す。
        /// 共通鍵は公開鍵で暗号化し、公開鍵の鍵長に合わせたサイズで返す。
        /// </summary>
        /// <returns>暗号化された共通鍵</returns>
        public virtual byte[] GetEncryptedKeyInfo()
        {
            
            // The algorithm name and size come from the public key itself; for example, a 2048-bit
            // RSA key is validated as RSA with size 2048.
            String wAlg = this.publicKey.Oid.FriendlyName;
            int wKeySize = this.publicKey.Key.KeySize;
            EbAlgorithmDefine wAlgorithmDefine = null;
            try
            {
                wAlgorithmDefine = this.algorithmUtils.ValidatePublicEncrypt(wAlg, wKeySize);
            }
            catch (NoSuchAlgorithmException wEx)
            {
                throw CreateException(null, wEx);
            }

            this.publicEncryptAlgorithmDefine = wAlgorithmDefine;

            String wBufAlg = wAlgorithmDefine.GetAlgorithm();
            byte[] wEncryptedKeyInfo = null;
            try
            {
                // The symmetric key bytes are encrypted with the public key's encoded value.
                // ToOctetString then fixes the result to KeySize/8 bytes, which is 256 for a
                // 2048-bit key.
                wEncryptedKeyInfo = this.encryptionUtils.Encrypt(this.secretKey.GetEncoded(), this.publicKey.EncodedKeyValue.RawData, wBufAlg);

                // オクテットにして返す
                wEncryptedKeyInfo = ToOctetString(wEncryptedKeyInfo, this.publicKey);
            }
            catch (NoSuchAlgorithmException wExNoSu)
            {
                throw CreateException("" + this.secretKey + "," + this.publicKey + "," + wBufAlg, wExNoSu);
            }
            catch (InvalidKeyException wExInvalidKey)
            {
                throw CreateException("" + this.secretKey + "," + this.publicKey + "," + wBufAlg, wExInvalidKey);
            }
            catch (Exception wEx)
            {
                throw CreateException("" + this.secretKey + "," + this.publicKey + "," + wBufAlg, wEx);
            }
            return wEncryptedKeyInfo;
        }

          /// <summary>
        /// 共通鍵暗号アルゴリズム対応
        /// 引数で渡される暗号化された共通鍵で、復号する時に呼出すことが目的で作られたメソッド。
        /// </summary>
        /// <param name="argEncryptedKeyInfo">argEncryptedKeyInfo</param>
        /// <returns>byte[]復号された共通鍵</returns>
        public virtual byte[] RestoreKeyInfo(byte[] argEncryptedKeyInfo)
        {
            //引数の返却してるだけ
            return argEncryptedKeyInfo;
        }

        /// <summary>
        /// デフォルトの署名用データを設定する。
        /// </summary>
        /// <param name="argTargetData">署名対象のデータ</param>
        public void InitSign(byte[] argTargetData)
        {
            this.initSignData = argTargetData;
        }

        /// <summary>
        /// デフォルトの方式で署名されたデータを返す。
        /// </summary>
        /// <returns>署名済みデータ</returns>
        public virtual byte[] GetSignedData()
        {
            // Tries each signing algorithm in list order and returns the first signature produced.
            // Only NoSuchAlgorithmException moves on to the next algorithm; signature, key, device
            // and login failures stop at once and are wrapped. If the list is empty or every
            // algorithm is unknown, the last algorithm name and last stored exception are wrapped
            // and thrown.
            EbAlgorithmDefine wAlgDefine = null;
            List<EbAlgorithmDefine> wSignAlgorithmDefines = null;
            try
            {
                wSignAlgorithmDefines = this.algorithmUtils.GetSignAlgorithmList();
            }
            catch (NoSuchAlgorithmException wNoSuchAlgorithmException)
            {
                throw CreateException(null, wNoSuchAlgorithmException);   // アルゴリズム見付けられず
            }

            String wBufAlg = null;
            NoSuchAlgorithmException wStoredException = new NoSuchAlgorithmException();
            foreach (EbAlgorithmDefine wAlgDefine2 in wSignAlgorithmDefines)
            {
                try
                {
                    wAlgDefine = wAlgDefine2;
                    wBufAlg = wAlgDefine.GetAlgorithm();
                    // Signs the data from InitSign with the PIN from SetPin and the slot number.
                    return this.encryptionUtils.Sign(this.initSignData, this.pin, this.slotNo, wBufAlg);
                }
                catch (NoSuchAlgorithmException wEx)
                {
                    // 次のアルゴリズムを試す
                    wStoredException = wEx;
                }
                catch (SignatureException wExNoSu)
                {
                    throw CreateException("" + this.initSignData + "," + wBufAlg, wExNoSu);
                }
                catch (InvalidKeyException wExInvalidKey)
                {
                    throw CreateException("" + this.initSignData + "," + wBufAlg, wExInvalidKey);
                }
                catch (EbEncryptionDeviceException wEx)
                {
                    throw CreateException("" + this.initSignData + "," + wBufAlg, wEx);
                }
                catch (EbEncryptionLoginFailedException wEx)
                {
                    throw CreateException("" + this.initSignData + "," + wBufAlg, wEx);
                }
            }

            throw CreateException(wBufAlg, wStoredException);
        }

        /// <summary>
        /// マルチ署名対応の署名メソッド
        /// </summary>
        /// <returns>署名済みデータ</returns>
        public virtual byte[] GetMultiSignedData(){

            // Delegates to GetSignedData unchanged, so this class produces a single signature.
            return this.GetSignedData();
        }

        /// <summary>
        /// デフォルトの方式で署名されたデータを検証する。
        /// </summary>
        /// <param name="argSignedData">署名済みデータの塊(署名結果。formatCertはPKCS#7の結果であることを意識しない作りとする)</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <returns>"署名の真偽(検証成功:true,失敗:false)"を返す</returns>
        public virtual bool VerifySignedData(Byte[] argSignedData, byte[] argSenderCert)
        {
            // Because this throws, the flag-taking overloads below can return only when
            // verification is skipped, unless a subclass overrides this method.
            throw new NotSupportedException();
        }

        /// <summary>
        /// 署名されたデータを復元する。
        /// </summary>
        /// <returns>署名データ</returns>
        public virtual byte[] RestoreSignedData()
        {
            return null;
        }
        /// <summary>
        /// デフォルトの方式で署名されたデータを返す。
        /// </summary>
        /// <param name="argId">id</param>
        /// <returns>署名データ</returns>
        public virtual byte[] GetOriginalSignedData(String argId)
        {
            // argId is not used here; the result is the same as GetSignedData.
            return GetSignedData();
        }
        /// <summary>
        /// デフォルトの方式で署名されたデータを検証する
        /// </summary>
        /// <param name="argSignedData">署名済みデータの塊(署名結果。formatCertはPKCS#7の結果であることを意識しない作りとする)</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <returns>"署名の真偽(検証成功:true,失敗:false)"を返す</returns>
        public virtual bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert)
        {
            return VerifySignedData(argSignedData, argSenderCert);
        }

        /// <summary>
        /// 署名されたデータを復元する。
        /// </summary>
        /// <returns>署名データ</returns>
        public virtual byte[] RestoreOriginalSignedData()
        {
            return null;
        }

        /// <summary>
        /// 署名データのIDを復元する。
        /// </summary>
        /// <returns>署名データのID</returns>
        public virtual String GetOriginalSignedDataId()
        {
            return null;
        }

        internal String GetPin()
        {
            return this.pin;
        }

        internal ComponentException CreateException(String argMessage, Exception argThrowable)
        {
            // The recorded source is this class's type name even for a subclass instance, because
            // typeof is fixed at compile time.
            return EbEncryptionMessage.CreateException(argMessage, typeof(EbDefaultCryptoMessageSyntax).ToString(), argThrowable);
        }


        /// <summary>
        /// デフォルトの方式で署名されたデータを検証する。
        /// </summary>
        /// <param name="argSignedData">署名済みデータの塊(署名結果。formatCertはPKCS#7の結果であることを意識しない作りとする)</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <param name="argVerifyCert">証明書チェックのオプションボリューム(検証を実施しない場合はtrueを返却)</param>
        /// <returns>署名の真偽(検証成功:true,失敗:false)を返す</returns>
        public virtual bool VerifySignedData(byte[] argSignedData, byte[] argSenderCert, Boolean argVerifyCert)
        {

            // A false flag skips verification and reports success without examining the data or
            // the certificate.
            if (argVerifyCert==false)
            {
                return true;
            }
            return VerifySignedData(argSignedData, argSenderCert);
        }

        /// <summary>
        /// デフォルトの方式で署名されたデータを検証する。
        /// </summary>
        /// <param name="argSignedData">署名済みデータの塊</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <param name="argVerifyCert">検証を実施しない場合はfalse(trueを返却)</param>
        /// <returns>署名の真偽(検証成功:true,失敗:false)を返す</returns>
        public virtual bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert, bool argVerifyCert)
        {

            // Same skip rule. Otherwise the call delegates, which by default ends in
            // VerifySignedData's NotSupportedException.
            if (argVerifyCert == false)
            {
                return true;
            }
            return VerifyOriginalSignedData(argSignedData, argSenderCert);
        }

        /// <summary>
        /// プロパティ"useDefaultNamespace"をセットする。
        /// </summary>
        /// <param name="argUseDefaultNamespace">argUseDefaultNamespace</param>
        public void SetUseDefaultNamespace(bool argUseDefaultNamespace)
        {
            this.useDefaultNamespace = argUseDefaultNamespace;
        }

        /// <summary>
        /// RSA暗号化された鍵を公開鍵の鍵長に合わせたサイズにして返す。
        /// </summary>
        /// <param name="argEncryptedData">RSA暗号化されたデータ</param>
        /// <param name="argPublicKey">暗号化に使った公開鍵</param>
        /// <returns>サイズ調整した暗号化データ</returns>
        internal byte[] ToOctetString(byte[] argEncryptedData, PublicKey argPublicKey)
        {
            // The target length is the key size in bytes; for example, 2048 bits gives 256.
            return ToOctetString(argEncryptedData, argPublicKey.Key.KeySize / 8);
        }

        /// <summary>
        /// RSA暗号化された鍵をサイズ調整する（オクテットストリーム長を合わせる）処理
        /// </summary>
        /// <param name="argEncryptedData">RSA暗号化されたデータ</param>
        /// <param name="argByteLength">取得する値の指定</param>
        /// <returns>サイズ調整した暗号化データ</returns>
        internal byte[] ToOctetString(byte[] argEncryptedData, int argByteLength)
        {
            // Fits an RSA result to exactly argByteLength bytes; when the length already matches,
            // the same array is returned.
            int wLeft = argByteLength - argEncryptedData.Length;
            if (wLeft == 0)
            {
                return argEncryptedData;
            }

            int wZeroLength = 0;
            byte[] wRet = new byte[argByteLength];
            // When the input is too long, only leading zero bytes may be dropped. For a 256-byte
            // target, a 257-byte input starting with 0x00 has one zero, 256 bytes remain, and
            // those are returned. An input without a leading zero, or with fewer zeros than the
            // excess, throws.
            if (wLeft < 0)
            {
                foreach (byte wQuea in argEncryptedData)
                {
                    if (wQuea != 0x00)
                        break;
                    ++wZeroLength;
                }
                if (wZeroLength == 0)
                {
                    throw new Exception("toOctetString():RSA暗号結果のサイズが " + argByteLength + "バイトを超えています。 encryptedData="
                            + EbDERDecoder.ToHexString(argEncryptedData));
                }
                wLeft = argByteLength - (argEncryptedData.Length - wZeroLength);
                if (wLeft < 0)
                {
                    throw new Exception("toOctetString():RSA暗号結果のサイズが " + argByteLength + "バイトを超えています。 encryptedData="
                            + EbDERDecoder.ToHexString(argEncryptedData));
                }
                // Copying the last argByteLength bytes keeps any surplus leading zeros. For
                // example, 258 bytes with three leading zeros and a 256-byte target give bytes 2
                // to 257, which start with one zero.
                System.Array.Copy(argEncryptedData, (argEncryptedData.Length - argByteLength), wRet, 0, argByteLength);
                return wRet;
            }
            wRet = new byte[argByteLength];
            // When the input is too short, the value is right-aligned into a zero-filled array, so
            // 255 bytes become 256 with one leading 0x00.
            System.Array.Copy(argEncryptedData, 0, wRet, wLeft, argEncryptedData.Length);
            return wRet;
        }
    }
}

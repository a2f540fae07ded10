/*
 * Provides symmetric-key encryption, digests, signing, certificate retrieval and
 * signature/certificate verification by choosing algorithms through the algorithm utility and
 * handing the actual cryptographic work to the encryption utilities wrapper. The constructor runs
 * Init, which builds the wrapper, the algorithm utility and the CMS object from the kit, so every
 * other method depends on those fields being set. The pin and slotNo fields are shared state
 * passed to device-backed certificate and signing calls; SetPin also forwards the PIN to the CMS
 * object. Failures are usually rethrown as a ComponentException built by CreateException, with
 * some exception types passing through unwrapped.
 */
using System.IO;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// Defaultの共通鍵暗号クラスです。
    /// </summary>
    public class EbDefaultUsefulEncryption : EbUsefulEncryption
    {
        /// <summary>
        /// ユーティリティの暗号ラッパーです。
        /// </summary>
        public EbEncryptionUtilsWrapper encryptionUtils;

        /// <summary>
        /// アルゴリズムユーティリティです。
        /// </summary>
        public EbAlgorithmUtils algorithmUtils;

        /// <summary>
        /// CMSのソースデータです。
        /// </summary>
        public EbCryptoMessageSyntax cryptoMessageSyntax;

        /// <summary>
        /// Pinです。
        /// </summary>
        internal string pin;

        /// <summary>
        /// BESの場合のスロット番号です。
        /// </summary>
        internal int slotNo;

        /// <summary>
        /// コンストラクタです。
        /// </summary>
        /// <param name="argFactory">暗号部品の生成キット</param>
        public EbDefaultUsefulEncryption(EbUsefulEncryptionKit argFactory)
        {
            // Init must run before anything else because every method dereferences the three
            // collaborator fields it assigns.
            Init(argFactory);
        }

        /// <summary>
        /// Pinを設定します。
        /// </summary>
        /// <param name="argPin">Pin</param>
        public void SetPin(string argPin)
        {
            // The stored PIN is what Sign and GetCertificate pass with slotNo, and the next line
            // copies it to the CMS object. Assigning the field directly would not update the CMS
            // copy.
            pin = argPin;
            cryptoMessageSyntax.SetPin(pin);
        }

        /// <summary>
        /// 暗号ユーティリティを返却します。
        /// </summary>
        /// <returns>暗号ユーティリティ</returns>
        public EbEncryptionUtils GetEncryptionUtils()
        {
            return encryptionUtils;
        }

        /// <summary>
        /// CMSのソースデータオブジェクトを返却します。
        /// </summary>
        /// <returns>CMSのソースデータオブジェクト</returns>
        public EbCryptoMessageSyntax GetCryptoMessageSyntax()
        {
            return cryptoMessageSyntax;
        }

        /// <summary>
        /// ダイジェストを返却します。
        /// 　暗号アルゴリズム定義ファイルに定義されているダイジェストアルゴリズムを先頭から順次取得し、実施が成功するまで実行します。
        /// </summary>
        /// <param name="argTargetData">ダイジェスト対象データ</param>
        /// <returns>ダイジェスト</returns>
        /// <seealso cref="EbMessageDigest"/>
        public EbMessageDigest GetDigest2(byte[] argTargetData)
        {
            //----------------------------------------
            // ダイジェストアルゴリズムリストを取得
            //----------------------------------------
            List<EbAlgorithmDefine> algList = null;
            try
            {
                // The list order sets the priority: the first algorithm whose digest succeeds is
                // the one returned.
                algList = algorithmUtils.GetDigestAlgorithmList();
            }
            catch (NoSuchAlgorithmException e)
            {
                // A failure to read the list is wrapped with an empty message, so the cause
                // carries all the detail.
                throw CreateException("", e);
            }

            //----------------------------------------
            // ダイジェストオブジェクト生成
            //----------------------------------------
            String enableAlg = null;
            // One digest object is reused across attempts and is returned only after both its
            // definition and value are set for the same algorithm.
            EbMessageDigest digest = new EbMessageDigest();

            // Only the most recent NoSuchAlgorithmException is kept as the final cause. Other
            // exception types thrown inside the loop are not caught and propagate unwrapped.
            NoSuchAlgorithmException ewk = null;
            foreach (EbAlgorithmDefine algFine in algList)
            {
                try
                {
                    //----------------------------------------
                    // ダイジェストを取得
                    //----------------------------------------
                    enableAlg = algFine.GetAlgorithm();
                    digest.SetAlgorithmDefine(algFine);
                    // SetAlgorithmDefine runs before the digest is computed, so if GetDigest
                    // throws, the definition is already set; the catch below clears it again.
                    digest.SetDigest(encryptionUtils.GetDigest(argTargetData, enableAlg));

                    return digest;
                }
                catch (NoSuchAlgorithmException e)
                {
                    ewk = e;
                    enableAlg = null;
                    // Resetting both fields keeps a failed algorithm's definition from lingering
                    // into the next attempt.
                    digest.SetAlgorithmDefine(null);
                    digest.SetDigest(null);
                }
            }

            // Reached when every listed algorithm failed or the list was empty. With an empty
            // list, ewk is still null and the exception has no cause.
            throw CreateException("", ewk);
        }

        /// <summary>
        /// ダイジェストを返却します。
        /// 　指定されたアルゴリズムでダイジェストを返却します。
        /// </summary>
        /// <param name="argTargetData">ダイジェスト対象データ</param>
        /// <param name="argXmlString">dsタグのAlgorithm属性に指定する文字列</param>
        /// <returns>ダイジェスト</returns>
        public EbMessageDigest GetDigest2(byte[] argTargetData, String argXmlString)
        {
            EbMessageDigest digest = new EbMessageDigest();
            try
            {
                //----------------------------------------
                // ダイジェストアルゴリズム定義取得
                //----------------------------------------
                EbAlgorithmDefine definedAlg = null;
                // A null, empty or whitespace-only string, for example "   ", which trims to
                // length 0, falls back to the SHA-1 XML signature identifier.
                if (argXmlString == null || argXmlString.Trim().Length == 0)
                {
                    String xmlString = "http://www.w3.org/2000/09/xmldsig#sha1";
                    definedAlg = algorithmUtils.GetAlgorithmByXmlString(xmlString);
                }
                else
                {
                    definedAlg = algorithmUtils.GetAlgorithmByXmlString(argXmlString);
                }

                //----------------------------------------
                // 妥当性チェック
                //----------------------------------------
                algorithmUtils.ValidateVerifyDigest(definedAlg.GetAlgorithm());

                //----------------------------------------
                // ダイジェスト取得
                //----------------------------------------
                digest.SetAlgorithmDefine(definedAlg);
                digest.SetDigest(encryptionUtils.GetDigest(argTargetData,definedAlg.GetAlgorithm()));
            }
            catch (NoSuchAlgorithmException e)
            {
                // The message uses the caller's argument as given, which may be null or blank even
                // though the SHA-1 default was looked up.
                throw CreateException(argXmlString, e);
            }

            return digest;
        }

        /// <summary>
        /// 署名を返却します。
        /// 　暗号アルゴリズム定義ファイルに定義されている署名アルゴリズムを先頭から順次取得し、実施が成功するまで実行します。
        /// </summary>
        /// <param name="argTargetData">署名対象データ</param>
        /// <returns>署名</returns>
        public byte[] Sign(byte[] argTargetData)
        {
            //----------------------------------------
            // 署名アルゴリズムリストを取得
            //----------------------------------------
            List<EbAlgorithmDefine> algList = null;
            try
            {
                algList = algorithmUtils.GetSignAlgorithmList();
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException("", e);
            }

            //----------------------------------------
            // 認識番号の秘密鍵の鍵長を取得
            //----------------------------------------
            int keyLength = 0;
            try
            {
                // The key length is taken from the certificate read from the device with the
                // current pin and slotNo. All three catches wrap the error the same way, so any
                // failure here stops signing before the algorithm loop starts.
                keyLength = EbAlgorithmUtils.GetKeyLength(new X509Certificate2(encryptionUtils.GetCertificate(pin, slotNo)));
            }
            catch (EbEncryptionDeviceException e)
            {
                throw CreateException("", e);
            }
            catch (EbEncryptionLoginFailedException e)
            {
                throw CreateException("", e);
            }
            catch (Exception e)
            {
                throw CreateException("", e);
            }

            //----------------------------------------
            // 署名
            //----------------------------------------
            string enableAlg = null;
            // Holds the reason the last candidate was rejected: either a key-length mismatch
            // message or a NoSuchAlgorithmException.
            Exception ewk = null;
            foreach (EbAlgorithmDefine algFine in algList)
            {
                try
                {
                    //----------------------------------------
                    // 鍵長の整合性チェック
                    //----------------------------------------
                    enableAlg = algFine.GetAlgorithm();
                    // Only algorithms whose defined key length equals the certificate's are tried.
                    // For example, with a 2048-bit certificate and list entries defined for 1024
                    // and 2048, the first is skipped and the second is used.
                    if (keyLength != algFine.GetKeyLength())
                    {
                        ewk = new Exception("keyLength=" + keyLength);
                        continue;
                    }

                    //----------------------------------------
                    // 署名
                    //----------------------------------------
                    return encryptionUtils.Sign(argTargetData, pin, slotNo, enableAlg);
                }
                catch (NoSuchAlgorithmException e)
                {
                    ewk = e;
                }
                catch (SignatureException e)
                {
                    throw CreateException(argTargetData + "," + enableAlg, e);
                }
                catch (InvalidKeyException e)
                {
                    throw CreateException(argTargetData + "," + enableAlg, e);
                }
                catch (EbEncryptionDeviceException e)
                {
                    throw CreateException(argTargetData + "," + enableAlg, e);
                }
                catch (EbEncryptionLoginFailedException e)
                {
                    throw CreateException(argTargetData + "," + enableAlg, e);
                }

            }

            // Reached when no entry matched the key length or all matching ones were unavailable.
            // With an empty list, both ewk and enableAlg are null here.
            throw CreateException(argTargetData + "," + enableAlg, ewk);
        }

        /// <summary>
        /// 認識番号の証明書を返却します。
        /// </summary>
        /// <returns>認識番号の証明書</returns>
        public byte[] GetCertificate()
        {
            byte[] returnCert = null;
            try
            {
                // Reads the certificate with the same pin and slotNo that Sign uses. Every
                // exception type is wrapped with an empty message.
                returnCert = encryptionUtils.GetCertificate(pin, slotNo);
            }
            catch (EbEncryptionDeviceException e)
            {
                throw CreateException("", e);
            }
            catch (EbEncryptionLoginFailedException e)
            {
                throw CreateException("", e);
            }
            catch (Exception e)
            {
                throw CreateException("", e);
            }

            return returnCert;
        }

        /// <summary>
        /// 共通鍵を復元します。
        /// 　共通鍵バイト配列サイズに応じて以下のアルゴリズムで復元を行う。
        /// 　24：トリプルDES
        /// 　それ以外：AES
        /// </summary>
        /// <param name="argSecretKey">共通鍵</param>
        /// <returns>共通鍵バイト配列</returns>
        public byte[] RestoreSymmetricKey(byte[] argSecretKey)
        {
            String xmlString = null;
            // The algorithm is chosen from the key length alone: 24 bytes gives DES-EDE3, and any
            // other length, for example 16 or 32, gives AES. The name goes straight to the wrapper
            // without an algorithm-definition lookup, and a null key throws NullReferenceException
            // unwrapped.
            if (argSecretKey.Length == 24)
            {
                xmlString = "DES-EDE3";
            }
            else
            {
                xmlString = "AES";
            }

            return encryptionUtils.RestoreSymmetricKey(argSecretKey, xmlString);
        }

        /// <summary>
        /// 共通鍵を復元します。
        /// </summary>
        /// <param name="argSecretKey">共通鍵</param>
        /// <param name="argXmlString">共通鍵のアルゴリズム</param>
        /// <returns>復元した共通鍵</returns>
        public byte[] RestoreSymmetricKey(byte[] argSecretKey, String argXmlString)
        {
            //----------------------------------------
            // 共通鍵アルゴリズム定義取得
            //----------------------------------------
            EbAlgorithmDefine definedAlg = null;
            try
            {
                // Unlike the one-argument overload, this resolves the XML string to a defined
                // algorithm name first. Only a lookup failure is wrapped; errors from the restore
                // call itself propagate as thrown.
                definedAlg = algorithmUtils.GetAlgorithmByXmlString(argXmlString);
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException(argXmlString, e);
            }

            //----------------------------------------
            // 共通鍵の復元
            //----------------------------------------
            String alg = definedAlg.GetAlgorithm();
            return encryptionUtils.RestoreSymmetricKey(argSecretKey, alg);
        }

        /// <summary>
        /// 暗号化を行います。
        /// 　XMLのアルゴリズムで暗号を行う。アルゴリズムの指定が無ければTrippleDESで暗号化を行う。
        /// 　初期ベクターを使用するアルゴリズムの場合は、平文データから初期ベクターを求めて暗号化を行う。
        /// </summary>
        /// <param name="argDataBytes">暗号化対象の平文バイト配列</param>
        /// <param name="argSecretKey">共通鍵</param>
        /// <param name="argXmlString">暗号アルゴリズムのXML文字列</param>
        /// <returns>暗号化結果</returns>
        public byte[] Encrypt(byte[] argDataBytes, byte[] argSecretKey, String argXmlString)
        {
            byte[] encryptDatas = null;
            EbAlgorithmDefine definedAlg;
            //----------------------------------------
            // アルゴリズム定義取得
            //----------------------------------------
            String enableXmlString = argXmlString;
            // A null or blank algorithm string defaults to DES-EDE3, the same name the
            // one-argument RestoreSymmetricKey picks for 24-byte keys.
            if (enableXmlString == null || enableXmlString.Trim().Length == 0)
            {
                enableXmlString = "DES-EDE3";
            }

            //----------------------------------------
            // 暗号化
            //----------------------------------------
            try
            {
                definedAlg = algorithmUtils.GetAlgorithmByXmlString(enableXmlString);
                String alg = definedAlg.GetAlgorithm();

                // An algorithm defined with an IV size of 0 returns the ciphertext alone, with no
                // prefix.
                if (definedAlg.GetIvSize() == 0)
                {
                    encryptDatas = encryptionUtils.Encrypt(argDataBytes, argSecretKey, alg);
                }
                else
                {
                    // The IV is derived by EbAlgorithmUtils from the plaintext and the algorithm
                    // definition rather than supplied by the caller.
                    byte[] iv = EbAlgorithmUtils.CreateIV(argDataBytes, definedAlg);
                    encryptDatas = encryptionUtils.Encrypt(argDataBytes, argSecretKey, iv, alg);
                    // The output is the IV followed by the ciphertext. For example, an 8-byte IV
                    // and 24 bytes of ciphertext give a 32-byte result, so a reader must split off
                    // the IV using the same definition's IV size. The stream is presized to that
                    // total.
                    MemoryStream baos = new MemoryStream(iv.Length + encryptDatas.Length);

                    baos.Write(iv, 0, iv.Length);
                    baos.Write(encryptDatas, 0, encryptDatas.Length);

                    //========================================
                    // 初期化ベクトルを暗号文の先頭に結合したデータを返します。
                    //========================================
                    encryptDatas = baos.ToArray();
                }

            }
            catch (NoSuchAlgorithmException e)
            {
                // Because of the final catch-all, every exception from the lookup, IV creation,
                // encryption or stream writes leaves this method wrapped with the same message.
                throw CreateException(argDataBytes + "," + argSecretKey + "," + argXmlString, e);
            }
            catch (InvalidKeyException e)
            {
                throw CreateException(argDataBytes + "," + argSecretKey + "," + argXmlString, e);
            }
            catch (Exception e)
            {
                throw CreateException(argDataBytes + "," + argSecretKey + "," + argXmlString, e);
            }

            return encryptDatas;
        }

        /// <summary>
        /// 検証を実施する。
        /// </summary>
        /// <param name="argPlainData">検証元データ</param>
        /// <param name="argSignedData">署名</param>
        /// <param name="argSenderCert">送信者の証明書</param>
        /// <returns>署名アルゴリズムのいずれかで検証に成功すればtrue</returns>
        public bool Verify(byte[] argPlainData, byte[] argSignedData, byte[] argSenderCert)
        {
            try
            {
                // Each signing algorithm is tried in list order and true is returned on the first
                // success. Unlike Sign, candidates are not filtered by key length. Any exception,
                // including one from reading the list, ends the search and is wrapped.
                foreach (EbAlgorithmDefine algFine in algorithmUtils.GetSignAlgorithmList())
                {
                    if (encryptionUtils.Verify(argPlainData, argSignedData, algFine.GetAlgorithm(), argSenderCert))
                    {
                        return true;
                    }
                }
            }
            catch (Exception e)
            {
                throw CreateException("" + argSenderCert, e);
            }
            // False means no listed algorithm verified the signature; an empty list also yields
            // false.
            return false;
        }

        /// <summary>
        /// 証明書の検証を実施します。
        /// </summary>
        /// <param name="argCert">検証対象の証明書</param>
        /// <returns>true：成功，false：失敗</returns>
        public bool VerifyCert(byte[] argCert)
        {
            bool verifyResult = false;
            try
            {
                // The whole check is delegated to the wrapper. Every exception type is wrapped the
                // same way, so the specific catches only document the expected failures.
                verifyResult = encryptionUtils.VerifyCert(argCert);
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException("" + argCert, e);
            }
            catch (SignatureException e)
            {
                throw CreateException("" + argCert, e);
            }
            catch (InvalidKeyException e)
            {
                throw CreateException("" + argCert, e);
            }
            catch (FileNotFoundException e)
            {
                throw CreateException("" + argCert, e);
            }
            catch (EbEncryptionCRLException e)
            {
                throw CreateException("" + argCert, e);
            }
            catch (Exception e)
            {
                throw CreateException("" + argCert, e);
            }

            return verifyResult;
        }

        /// <summary>
        /// 共通鍵暗号クラス初期処理を行います。
        /// </summary>
        /// <param name="argFactory">暗号部品の生成キット</param>
        internal void Init(EbUsefulEncryptionKit argFactory)
        {
            // The kit's result is cast to the wrapper type, so a kit returning any other
            // EbEncryptionUtils implementation throws InvalidCastException from the constructor.
            // The CMS object is created last because it takes the two utilities just assigned.
            this.encryptionUtils = (EbEncryptionUtilsWrapper)argFactory.CreateEncryptionUtils();
            this.algorithmUtils = argFactory.CreateAlgorithmUtils();
            this.cryptoMessageSyntax = argFactory.CreateCryptoMessageSyntax(
                this.encryptionUtils,
                this.algorithmUtils);
        }

        internal ComponentException CreateException(String argMessage, Exception argThrowable)
        {
            // GetType() gives the runtime class name, so a subclass reports its own name rather
            // than EbDefaultUsefulEncryption.
            return EbEncryptionMessage.CreateException(argMessage, GetType().Name, argThrowable);
        }

    }
}

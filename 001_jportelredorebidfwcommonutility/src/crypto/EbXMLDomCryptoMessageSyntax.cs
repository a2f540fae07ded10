/*
 * Carries the base class's encrypted data, encrypted keys and signatures as XML elements. The
 * generation methods take the base class's raw output, or its signing input and PIN, and hand it
 * to an XML encrypted generator or a DOM signature generator, returning the encoded element. The
 * restore methods parse an XML element back out, choose the decryption algorithm from the
 * element's algorithm name, and pass only the cipher value to the base class. Each verification
 * creates a new verifier and stores the extracted payload in a field. For attached data it also
 * stores the name attribute, and the Restore and Get getters simply return those fields.
 */
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using log4net;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// データセット電子署名チェック・変換用クラスのデフォルト実装(XML DOMライブラリ使用版)
    /// </summary>
    public class EbXMLDomCryptoMessageSyntax : EbDefaultCryptoMessageSyntax
    {
        /** 署名データを検証して復号した結果のデータ */
        internal byte[] restoreSignedData;
        /** 署名データを検証して復号した結果のデータ */
        internal byte[] restoreOriginalSignedData;
        /** 付属ファイルの(属性fileに記載の)ファイル名 */
        internal string originalSignedDataId;
        /// <summary>
        /// EbXMLDomCryptoMessageSyntaxクラスのコンストラクタ
        /// </summary>
        /// <param name="argEncryptionUtils">暗号情報ユーティリティ</param>
        /// <param name="argAlgorithm">アルゴリズムユーティリティ</param>
        public EbXMLDomCryptoMessageSyntax(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithm) : base(argEncryptionUtils, argAlgorithm)
        {
        }
        // --------------------------------
        // データ生成
        // --------------------------------

        /// <summary>
        /// データセットを含んだEncryptedDataを取得する<br/>
        /// 公通協フォーマットの処理
        /// </summary>
        /// <returns>EncryptedDataのバイナリ</returns>
        public override byte[] GetEncryptedData()
        {

            // 暗号データ
            byte[] encryptedData = base.GetEncryptedData();

            // EncryptedData要素を作成
            EbXMLEncryptedGenerator encryptedGenerator = EbXMLEncryptedGenerator.GetInstance();
            // The XML algorithm identifier comes from the encrypt algorithm definition held by the
            // base class, and "BASE64" is the encoding passed for the cipher bytes.
            encryptedGenerator.Init(encryptAlgorithmDefine.GetXmlString(), "BASE64", encryptedData);
            return encryptedGenerator.GenerateEncryptedData().GetEncoded();
        }

        /// <summary>
        /// 暗号データを復号化して元データ取得する
        /// </summary>
        /// <param name="argEncryptedData">暗号データ</param>
        /// <param name="argSecretKey">共通鍵</param>
        /// <returns>元データ</returns>
        public override byte[] RestoreEncryptedData(byte[] argEncryptedData, CommonKey argSecretKey)
        {
            // EncryptedData要素を取得
            EbXMLEncryptedData encryptedData = EbXMLEncryptedFactory.GetInstance().GenerateEncryptedData(new EbXMLEncryptedDataEncodedSpec(argEncryptedData));

            // アルゴリズムを取得
            string algorithm = encryptedData.GetAlgorithm();

            // keySize stays 0 for "DES-EDE3". Otherwise it is the key length in bits: a 16-byte
            // key gives 128 and a 32-byte key gives 256. It is passed to the lookup together with
            // the XML algorithm name.
            int keySize = 0;
            if (!algorithm.Equals("DES-EDE3"))
            {
                keySize = argSecretKey.GetEncoded().Length * 8;
            }

            // decryptAlgorithmDefine is assigned before the base RestoreEncryptedData call below,
            // so the algorithm read from the element is the one in place for decryption. An
            // unknown name or size surfaces as NoSuchAlgorithmException and is rethrown through
            // CreateException.
            try
            {
                // アルゴリズム取得
                this.decryptAlgorithmDefine = algorithmUtils.GetAlgorithmByXmlString(algorithm, keySize);
            }
            catch (NoSuchAlgorithmException ex)
            {
                throw CreateException(ex.Message, ex);
            }

            // 元データを復号
            return base.RestoreEncryptedData(encryptedData.GetCipherValue(), argSecretKey);
        }

        /// <summary>
        /// EncryptedKey要素を取得する
        /// </summary>
        /// <returns>EncryptedKey要素のバイナリデータ</returns>
        public override byte[] GetEncryptedKeyInfo()
        {

            // 暗号データ(CipherData要素)
            byte[] encryptedKeyInfo = base.GetEncryptedKeyInfo();

            // EncryptedKey要素を作成
            EbXMLEncryptedGenerator encryptedGenerator = EbXMLEncryptedGenerator.GetInstance();
            encryptedGenerator.Init(publicEncryptAlgorithmDefine.GetXmlString(), "BASE64", encryptedKeyInfo);
            return encryptedGenerator.GenerateEncryptedKeyInfo().GetEncoded();
        }

        /// <summary>
        /// 暗号データを復号化して元データ取得する
        /// </summary>
        /// <param name="argEncryptedKeyInfo">EncryptedKeyデータ</param>
        /// <returns>元データ</returns>
        public override byte[] RestoreKeyInfo(byte[] argEncryptedKeyInfo)
        {
            // Only pulls the CipherValue bytes out of the EncryptedKey element; no decryption
            // happens in this method.
            return EbXMLEncryptedFactory.GetInstance().GenerateEncryptedKeyInfo(new EbXMLEncryptedKeyInfoEncodedSpec(argEncryptedKeyInfo)).GetCipherValue();
        }

        /// <summary>
        /// 署名情報を取得する
        /// </summary>
        /// <returns>署名付きデータ</returns>
        public override byte[] GetSignedData()
        {
            // A new generator is built on every call, and useDefaultNamespace is copied onto it
            // before signing initSignData with the PIN from GetPin.
            EbXMLDomSignatureGenerator generator = new EbXMLDomSignatureGenerator(encryptionUtils, algorithmUtils);
            generator.SetUseDefaultNamespace(useDefaultNamespace);
            return generator.GenerateSignature(initSignData, GetPin()).GetEncoded();
        }

        /// <summary>
        /// 複数署名の署名情報を取得する
        /// </summary>
        /// <returns>署名付きデータ</returns>
        public override byte[] GetMultiSignedData()
        {
            // Same flow as single signing, but this generator keeps the Signature elements already
            // present in initSignData and appends them again, so earlier signatures stay in the
            // output.
            EbXMLDomMultiSignatureGenerator generator = new EbXMLDomMultiSignatureGenerator(encryptionUtils, algorithmUtils);
            generator.SetUseDefaultNamespace(useDefaultNamespace);
            return generator.GenerateSignature(initSignData, GetPin()).GetEncoded();
        }

        // --------------------------------
        // 署名検証
        // --------------------------------

        /// <summary>
        /// 署名検証を行い、データを取得する
        /// </summary>
        /// <param name="argSignedData">署名付きデータ</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <returns>検証結果</returns>
        public override bool VerifySignedData(byte[] argSignedData, byte[] argSenderCert)
        {
            // Delegates to the three-argument overload with certificate verification turned on.
            return VerifySignedData(argSignedData, argSenderCert, true);
        }

        /// <summary>
        /// 署名検証した結果データを取得する
        /// </summary>
        /// <returns>署名検証した結果データ</returns>
        public override byte[] RestoreSignedData()
        {
            // Holds null until VerifySignedData succeeds, and null again after a failed
            // verification, because that method clears the field first.
            return restoreSignedData;
        }

        /// <summary>
        /// 付属(実)データの署名情報を取得する
        /// </summary>
        /// <param name="argId">付属関数のID</param>
        /// <returns>署名付きデータ</returns>
        public override byte[] GetOriginalSignedData(string argId)
        {
            // argId is handed to the generator as the attachment id of the data being signed.
            var generator = new EbXMLDomOriginalSignatureGenerator(encryptionUtils, algorithmUtils);
            generator.SetUseDefaultNamespace(useDefaultNamespace);
            return generator.GenerateSignature(initSignData, GetPin(), argId).GetEncoded();
        }

        /// <summary>
        /// 付属(実)データの署名検証を行い、データを取得する
        /// </summary>
        /// <param name="argSignedData">署名付きデータ</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <returns>検証結果</returns>
        public override bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert)
        {
            // Delegates to the three-argument overload with certificate verification turned on.
            return VerifyOriginalSignedData(argSignedData, argSenderCert, true);
        }

        /// <summary>
        /// 付属(実)データの署名検証した結果データを取得する
        /// </summary>
        /// <returns>署名検証した結果データ</returns>
        public override byte[] RestoreOriginalSignedData()
        {
            // Holds null until VerifyOriginalSignedData succeeds, and null again after a failed
            // verification.
            return restoreOriginalSignedData;
        }

        /// <summary>
        /// 付属(実)データの属性のIDを取得する
        /// </summary>
        /// <returns>付属(実)データの属性のID</returns>
        public override string GetOriginalSignedDataId()
        {
            // Only assigned by a successful VerifyOriginalSignedData; a failed call does not clear
            // it, so it keeps the id from the last success.
            return originalSignedDataId;
        }

        /// <summary>
        /// 署名検証を行い、データを取得する
        /// </summary>
        /// <param name="argSignedData">署名付きデータ</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <param name="argVerifyCert">証明書の検証を行う場合：true、行わない場合：false</param>
        /// <returns>検証結果</returns>
        public override bool VerifySignedData(byte[] argSignedData, byte[] argSenderCert, bool argVerifyCert)
        {
            EbXMLDomVerifier verifier = new EbXMLDomVerifier(encryptionUtils, algorithmUtils, argVerifyCert);
            // Cleared before verifying so that a failed check never leaves a payload from an
            // earlier call visible through RestoreSignedData.
            restoreSignedData = null;
            var result = verifier.Verify(argSignedData, argSenderCert);
            // The payload is read from the verifier only when Verify returned true.
            if (result)
                restoreSignedData = verifier.GetObjectData();
            return result;
        }

        /// <summary>
        /// 付属(実)データの署名検証を行い、データを取得する
        /// </summary>
        /// <param name="argSignedData">署名付きデータ</param>
        /// <param name="argSenderCert">送信元の証明書</param>
        /// <param name="argVerifyCert">証明書の検証を行う場合：true、行わない場合：false</param>
        /// <returns>検証結果</returns>
        public override bool VerifyOriginalSignedData(byte[] argSignedData, byte[] argSenderCert, bool argVerifyCert)
        {
            var verifier = new EbXMLDomOriginalVerifier(encryptionUtils, algorithmUtils, argVerifyCert);
            // Cleared before verifying so RestoreOriginalSignedData returns null after a failure.
            restoreOriginalSignedData = null;
            var result = verifier.Verify(argSignedData, argSenderCert);
            if (result)
            {
                // Both the decoded attachment bytes and the attachment's name are taken from the
                // same verifier, and only after success, since those getters throw while the
                // verifier is unverified.
                restoreOriginalSignedData = verifier.GetObjectData();
                originalSignedDataId = verifier.GetId();
            }
            return result;
        }


    }
}

/*
 * Verifies documents shaped like EbXMLDomSignatureGenerator's output. Verify locates a
 * SignedDocument element and detaches its Object element, whose first child becomes the payload.
 * It then checks every Signature element that carries an xmlns attribute. For each one, the Base64
 * digest of the canonical payload must equal DigestValue, the certificate must pass VerifyCert,
 * and the signature over the canonical SignedInfo must verify. Verify returns true only when at
 * least one such Signature exists and all of them pass, retrying each failure once. GetObjectData
 * later serializes the payload, so state flows between the two calls through fields.
 */
using System;
using System.IO;
using System.Xml;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using CertificateExpiredException = Org.BouncyCastle.Security.Certificates.CertificateExpiredException;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Utilities.Encoders;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXMLDomVerifier クラス</para>
    /// <para>説明: EbXMLの署名及び暗号文に復号を行う Verifier のDOM生成スキーマによる実装。（w3cの署名要領 に準拠）</para>
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public class EbXMLDomVerifier
    {

        internal EbEncryptionUtils encryptionUtils;
        internal EbAlgorithmUtils algorithmUtils;

        /// <summary>
        /// initDocument is the parsed input and documentElement the SignedDocument element found in
        /// it. dataElement is the payload: it is digested during verification and returned by
        /// GetObjectData.
        /// </summary>
        internal XmlDocument initDocument;
        internal XmlElement documentElement;
        internal XmlElement dataElement;

        /// <summary>
        /// Outcome of the most recent Verify call. GetObjectData refuses to run unless it is true.
        /// </summary>
        internal bool isVerify;

        /// <summary>
        /// This variant always enables certificate checking in VerifyCert.
        /// </summary>
        public EbXMLDomVerifier(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils)
                : this(argEncryptionUtils, argAlgorithmUtils, true)
        { }

        /// <summary>
        /// When false, VerifyCert returns true without any check.
        /// </summary>
        internal bool isVerifyCert = true;
        public EbXMLDomVerifier(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils, bool argVerifyCert)
        {
            this.encryptionUtils = argEncryptionUtils;
            this.algorithmUtils = argAlgorithmUtils;
            this.isVerifyCert = argVerifyCert;
        }

        public virtual bool Verify(byte[] argSignedData, byte[] argIssuerCert)
        {
            // Reset first, so a failing or throwing call disables GetObjectData even after an
            // earlier success.
            isVerify = false;
            String rootTag = "SignedDocument";

            // 文書生成
            initDocument = CreateDocument(argSignedData);
            // エレメント取得
            documentElement = initDocument.DocumentElement;
            // The input root may be SignedDocument itself or may contain one. The first descendant
            // in document order is used, and having none is an error.
            if (!documentElement.Name.Equals(rootTag))
            {
                XmlNodeList srd = documentElement.GetElementsByTagName(rootTag);
                if (srd == null || srd.Count == 0)
                {
                    throw CreateException("No <" + rootTag + "> element.", new ArgumentNullException("No <" + rootTag + "> element."));
                }
                documentElement = (XmlElement)srd.Item(0); ;
            }

            // The tag name comes from GetDataTagName ("Object" by default). dataElement is that
            // element's first child, which in generator output is the copy of the original root.
            XmlElement dataElem = (XmlElement)documentElement.GetElementsByTagName(GetDataTagName()).Item(0);
            dataElement = (XmlElement)dataElem.FirstChild;


            // The Object is detached before Signature elements are collected, so signatures nested
            // inside the payload are not counted. RemoveChild requires the Object to be a direct
            // child of SignedDocument; otherwise it throws.
            documentElement.RemoveChild(dataElem);
            //Signature要素を取得（複数の場合もあるので全取得）
            XmlNodeList nodeList = documentElement.GetElementsByTagName("Signature");

            //全てのSignature要素を署名検証する。
            int verifiedCount = 0;
            for (int i = 0; i < nodeList.Count; i++)
            {
                XmlElement signatureElem = (XmlElement)nodeList[i];
                // Only Signature elements carrying an xmlns attribute, meaning a default namespace
                // declaration in the text, are verified. Any others are skipped and not counted.
                if (signatureElem.HasAttribute("xmlns"))
                {
                    // A failed check is retried once after RetryVerifyElement adjusts Object
                    // elements inside the payload. Exceptions from VerifyElement are not retried;
                    // they propagate.
                    if (!VerifyElement(signatureElem, argIssuerCert))
                    {
                        if (!RetryVerifyElement(signatureElem, argIssuerCert))
                        {
                            // One Signature failing both attempts ends the whole verification with
                            // false.
                            return isVerify;
                        }
                    }
                    verifiedCount++;
                }
            }

            //検証できた署名が1つも無い場合は検証失敗とする。
            if (verifiedCount == 0)
            {
                // With no qualifying Signature at all, the result is false even though nothing
                // failed.
                return isVerify;
            }

            isVerify = true;
            return isVerify;
        }

        public virtual byte[] GetObjectData()
        {
            if (!isVerify)
            {
                // Called before a successful Verify, or after a failed one.
                throw new Exception("署名検証が行われていません。");
            }
            // シリアライズ
            byte[] xmlData = null;
            try {
                // Serializes only the payload element, not the surrounding SignedDocument, as
                // UTF-8.
                xmlData = SerializeXml(dataElement, "UTF-8");
            }
            catch (Exception e) {
                throw CreateException(dataElement + "", e);
            }

            return xmlData;
        }


        public X509Certificate2 GenerateCertificate(byte[] argCertificate)
        {
            // Builds the certificate from its encoded bytes only; no chain or revocation check
            // happens here.
            return new X509Certificate2(argCertificate);
        }


        public byte[] SerializeXml(XmlNode argNode, String argEncode)
        {
            EbXMLCanonicalizer canonicalizer = new EbXMLCanonicalizer();
            return canonicalizer.SerializeXml(argNode, (String)argEncode);
        }


        public byte[] SerializeXml(XmlDocument argDocument, String argEncode)
        {
            return SerializeXml(argDocument.DocumentElement, (String)argEncode);
        }

        /// <summary>
        /// Changes dataElement in place, so the added attributes remain for later Signatures and
        /// for GetObjectData.
        /// </summary>
        internal bool RetryVerifyElement(XmlElement theSignature, byte[] argIssuerCert)
        {
            // Object要素を取得
            XmlNodeList nodeList = dataElement.GetElementsByTagName("Object");
            int length = nodeList.Count;
            // Without an Object in the payload, the canonical bytes would not change, so the retry
            // fails straight away.
            if (length == 0)
            {
                //object要素は存在しないのでfalseを返却
                return false;
            }


            for (int i = 0; i < length; i++)
            {
                XmlElement objectElem = (XmlElement)nodeList.Item(i);
                if (!objectElem.HasAttribute("xmlns"))
                {
                    //Object要素のxmlns属性を生成する。
                    objectElem.SetAttribute("xmlns", "");
                }
            }


            //署名検証
            return VerifyElement(theSignature, argIssuerCert);
        }

        internal bool VerifyElement(XmlElement theSignature, byte[] argIssuerCert)
        {
            // 使用情報の取得
            X509Certificate2 x509Cert = null;
            RsaKeyParameters publicKey = null;
            int encrypt;
            {
                // Each lookup takes the first element with that tag name below this Signature. In
                // particular, only the first Reference is ever checked.
                XmlElement signedInfoElement = (XmlElement)theSignature.GetElementsByTagName("SignedInfo").Item(0);
                XmlElement signatureValueElement = (XmlElement)theSignature.GetElementsByTagName("SignatureValue").Item(0);
                XmlElement keyInfoElement = (XmlElement)theSignature.GetElementsByTagName("KeyInfo").Item(0);
                // The public key comes from the X509Certificate text when present, otherwise from
                // the Modulus and Exponent text.
                XmlNode cert = ((XmlElement)keyInfoElement.GetElementsByTagName("X509Certificate").Item(0))?.ChildNodes.Item(0);
                XmlElement module = (XmlElement)keyInfoElement.GetElementsByTagName("Modulus").Item(0);
                XmlElement exponent = (XmlElement)keyInfoElement.GetElementsByTagName("Exponent").Item(0);

                if (cert != null)
                {
                    byte[] certificate = EbXMLBase64.Decode(cert.Value);
                    try
                    {
                        x509Cert = GenerateCertificate(certificate);
                        // GetPublicKey returns the RSA public key DER sequence (modulus,
                        // publicExponent). Element 0, held in exponent2, is therefore the modulus,
                        // which matches RsaKeyParameters' (modulus, exponent) argument order.
                        // encrypt becomes the modulus size in bits, for example 2048.
                        DerSequence derObj = (DerSequence)Asn1Object.FromByteArray(x509Cert.GetPublicKey());
                        DerInteger exponent2 = (DerInteger)((Asn1Sequence)derObj)[0];
                        DerInteger module2 = (DerInteger)((Asn1Sequence)derObj)[1];

                        publicKey = new RsaKeyParameters(false, exponent2.PositiveValue, module2.PositiveValue);
                        encrypt = exponent2.Value.BitLength;
                    }
                    catch (CryptographicException e)
                    {
                        // Only CryptographicException is wrapped; a key that is not an RSA
                        // sequence fails with a cast exception that propagates unchanged.
                        throw CreateException(certificate + "", e);
                    }
                    // The certificate check runs before any digest work. false ends this
                    // Signature's check, and exceptions from VerifyCert propagate.
                    if (!VerifyCert(x509Cert.RawData))
                    {
                        return false;
                    }
                }
                else
                {
                    // Both values are read as decimal text. Generator output always takes the
                    // certificate branch, because it fills X509Certificate.
                    String strModule = module.ChildNodes.Item(0).Value;
                    String strExponent = exponent.ChildNodes.Item(0).Value;
                    
                    publicKey = new RsaKeyParameters( false, new Org.BouncyCastle.Math.BigInteger(strModule), new Org.BouncyCastle.Math.BigInteger(strExponent));
                    // Key size in bits, for example 2048 for a 2048-bit modulus. It selects and
                    // validates the signature algorithm below.
                    encrypt = new Org.BouncyCastle.Math.BigInteger(strModule).BitLength;
                }

                // ダイジェスト検証

                // ダイジェストアルゴリズム取得
                XmlElement referenceElement = (XmlElement)signedInfoElement.GetElementsByTagName("Reference").Item(0);
                String calcDigestAlgorithmStr = ((XmlElement)referenceElement.GetElementsByTagName("DigestMethod").Item(0)).GetAttribute("Algorithm");
                String sendDigestValueStr = ((XmlElement)referenceElement.GetElementsByTagName("DigestValue").Item(0)).ChildNodes[0].Value;

                EbAlgorithmDefine calcDigestAlgorithm = null;
                try
                {
                    // Maps the DigestMethod URI back to an algorithm definition. An unknown URI is
                    // wrapped and thrown.
                    calcDigestAlgorithm = this.algorithmUtils.GetAlgorithmByXmlString(calcDigestAlgorithmStr);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(calcDigestAlgorithmStr + "", e);
                }
                String calcDigestAlgorithmDefStr = calcDigestAlgorithm.GetAlgorithm();

                // CRYPTREC推奨暗号アルゴリズムへの準拠チェック②
                // ダイジェストアルゴリズムの準拠チェック
                try
                {
                    // The digest algorithm must pass the policy check before the digest is
                    // computed.
                    this.algorithmUtils.ValidateVerifyDigest(calcDigestAlgorithmDefStr);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(e.Message, e);
                }

                // Hashes the canonical payload, which mirrors the generator's digest of its
                // original root, since the payload is a copy of that root.
                byte[] orgInfoValueBinary = CanonicalizeData(dataElement);
                byte[] calcDigestValue = null;
                try
                {
                    calcDigestValue = encryptionUtils.GetDigest(orgInfoValueBinary, calcDigestAlgorithmDefStr);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(calcDigestAlgorithmDefStr + "", e);
                }

                bool isDigestVerify = false;
                String calcDigestValueStr = EbXMLBase64.Encode(calcDigestValue);
                // Compares Base64 strings with ordinal equality. A mismatch returns false rather
                // than throwing.
                isDigestVerify = CompareDigest(calcDigestValueStr, sendDigestValueStr);

                if (!isDigestVerify)
                {
                    return false;
                }                

                // 署名検証

                // 暗号化アルゴリズム含む署名アルゴリズム取得
                String signatureMethodAlgorithmStr = ((XmlElement)signedInfoElement.GetElementsByTagName("SignatureMethod").Item(0)).GetAttribute("Algorithm");
                try
                {
                    // The signature URI is resolved together with the key size, so one URI can map
                    // to different definitions for different key lengths. calcDigestAlgorithm is
                    // reused to hold that definition.
                    calcDigestAlgorithm = this.algorithmUtils.GetAlgorithmByXmlString(signatureMethodAlgorithmStr, encrypt);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(signatureMethodAlgorithmStr + "", e);
                }
                String signatureMethodAlgorithm = calcDigestAlgorithm.GetAlgorithm();

                // CRYPTREC推奨暗号アルゴリズムへの準拠チェック②
                // 証明書から署名アルゴリズム文字列の取得処理に指定した署名アルゴリズムが見つからない場合はエラーとする。
                try
                {
                    this.algorithmUtils.ValidateVerify(signatureMethodAlgorithm, encrypt);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(e.Message, e);
                }

                // SignedInfo is canonicalized as it appears in the parsed input and hashed with
                // the definition's digest algorithm. The verify calls below receive that hash,
                // mirroring the generator, which signs a precomputed hash.
                byte[] signedInfoValueBinary = Canonicalize(signedInfoElement);
                byte[] signedInfoDigest = null;
                try
                {
                    signedInfoDigest = encryptionUtils.GetDigest(signedInfoValueBinary, calcDigestAlgorithm.GetDigestAlgorithm());
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(calcDigestAlgorithm.GetDigestAlgorithm() + "", e);
                }


                // Only the first child node of SignatureValue is decoded.
                byte[] signatureValue = EbXMLBase64.Decode(signatureValueElement.ChildNodes.Item(0).Value);

                // 署名検証
                try
                {
                    if(x509Cert != null)
                    {
                        // isDigestVerify is reused to hold the signature result, checked against
                        // the certificate's raw bytes.
                        isDigestVerify = encryptionUtils.Verify(signedInfoDigest, signatureValue, signatureMethodAlgorithm, x509Cert.RawData);
                    }
                    else if (publicKey != null && encryptionUtils is EbAppletLocalEncryptionUtils)
                    {
                        // 証明書が無い場合は、文書中の鍵値ではなく、このユーティリティが持つ公開鍵
                        // （GenerateKeyPair または SetPublicKey）で署名を検証する
                        EbAppletLocalEncryptionUtils ale = (EbAppletLocalEncryptionUtils)encryptionUtils;
                        isDigestVerify = ale.GetPublicKey() != null && ale.Verify(signedInfoDigest, signatureValue, signatureMethodAlgorithm, ale.GetPublicKey());
                    }
                    else
                    {
                        // Reached when there is no certificate and the utility is not
                        // EbAppletLocalEncryptionUtils; the signature is then reported as not
                        // verified.
                        return false;
                    }
                }
                catch (InvalidKeyException e)
                {
                    throw CreateException(signatureMethodAlgorithm + "", e);
                }
                catch (SignatureException e)
                {
                    throw CreateException(signatureMethodAlgorithm + "", e);
                }
                catch (NoSuchAlgorithmException e)
                {
                    throw CreateException(signatureMethodAlgorithm + "", e);
                }

                return isDigestVerify;
            }
        }

        internal bool VerifyCert(byte[] argCertificate)
        {
            // Disabled checking accepts every certificate.
            if(!this.isVerifyCert)
            {
                return true;
            }

            bool isSuccessVerify = false;
            try
            {
                // VerifyCertメソッドはインターフェースに定義無しのため、EbEncryptionUtilsWrapperの場合のみチェックを行う。
                if (this.encryptionUtils is EbEncryptionUtilsWrapper)
                {
                    isSuccessVerify = ((EbEncryptionUtilsWrapper)this.encryptionUtils).VerifyCert(argCertificate);
                }
                else
                {
                    // With checking enabled and any other utility type, the final catch wraps this
                    // exception, so every certificate-bearing Signature makes Verify throw.
                    throw new NotSupportedException();
                }
            }
            catch (CertificateExpiredException e)
            {
                // Every failure is rethrown as a ComponentException. argCertificate + "" yields
                // the array's type name, not its contents.
                throw CreateException(argCertificate + "", e);
            }
            catch (CertificateException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (InvalidKeyException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (SignatureException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (System.IO.FileNotFoundException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (Org.BouncyCastle.Security.Certificates.CrlException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (EbEncryptionCRLException e)
            {
                throw CreateException(argCertificate + "", e);
            }
            catch (Exception e)
            {
                throw CreateException(argCertificate + "", e);
            }
            return isSuccessVerify;
        }

        internal bool CompareDigest(String argDigest1, String argDigest2)
        {
            // Ordinal, case-sensitive equality of the two Base64 texts.
            return argDigest1.Equals(argDigest2);
        }

        internal virtual String GetDataTagName()
        {
            // Changing this name changes both which element Verify detaches and whose first child
            // becomes the payload.
            return "Object";
        }

        internal virtual byte[] CanonicalizeData(XmlElement argElement)
        {
            // Default hook that canonicalizes the payload unchanged before it is digested.
            return Canonicalize(argElement);
        }

        internal byte[] Canonicalize(XmlElement argElement)
        {
            // 正規化
            byte[] canonicalizedData = null;
            try
            {
                // Any canonicalization failure is rethrown as a ComponentException carrying the
                // element's ToString text.
                EbXMLCanonicalizer canonicalizer = new EbXMLCanonicalizer();
                canonicalizedData = canonicalizer.Canonicalize(argElement);
            }
            catch (Exception e) {
                throw CreateException(argElement + "", e);
            }
            return canonicalizedData;
        }


        /// <summary>
        /// Documentの生成
        /// </summary>
        internal XmlDocument CreateDocument(byte[] argData)
        {
            XmlDocument newDoc = null;

            try
            {

                newDoc = new XmlDocument();

                MemoryStream reader = new MemoryStream(argData);
                XmlReaderSettings settings = new XmlReaderSettings();

                // Uses the same reader settings as the generator, so whitespace and comments
                // survive into canonicalization. Only ArgumentNullException (null data) and
                // XmlException are wrapped; other exceptions propagate.
                settings.ValidationType = ValidationType.None;
                settings.IgnoreWhitespace = false;
                settings.IgnoreComments = false;
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;

                XmlReader xmlReader = XmlReader.Create(reader, settings);

                newDoc.PreserveWhitespace = true;
                newDoc.Load(xmlReader);
            }
            catch (ArgumentNullException e) {
                throw CreateException("", e);
            }
            catch (XmlException e) {
                throw CreateException("", e);
            }

            return newDoc;
        }


        /// <summary>
        /// 検証用 ILogger Exception 生成
        /// </summary>
        internal jp.or.telredor.ebidfw.common.exception.ComponentException CreateException(String argMessage, Exception argThrowable)
        {
            // The message goes to EbEncryptionMessage with the runtime class name of this
            // verifier.
            return EbEncryptionMessage.CreateException(argMessage, this.GetType().Name, argThrowable);
        }
    }
}

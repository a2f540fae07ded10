/*
 * Builds an enveloping XML signature around a caller-supplied XML document. The two-argument
 * GenerateSignature parses the bytes and then calls the parameterless GenerateSignature. That
 * method loads the signing certificate and tries the signature algorithms allowed for the
 * certificate's key length. For each attempt it builds SignedInfo, which holds the digest of the
 * canonical input root, then signs a digest of the canonical SignedInfo. It then adds
 * SignatureValue, KeyInfo and an Object that carries a deep copy of the input. Finally the input
 * root is replaced by a SignedDocument element holding Object and Signature, and the tree is
 * serialized as UTF-8. Every intermediate element lives in an instance field, so the steps depend
 * on running in this order and share state within one call.
 */
using Org.BouncyCastle.Utilities;
using System;
using System.Collections.Generic;
using System.IO;
using System.Numerics;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Xml;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: ObXML Signature Generator クラス</para>
    /// <para>説明: EbXML Signature Generator のDOM生成スキーマによる実装。（w3cの署名要領 に準拠）</para>
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public class EbXMLDomSignatureGenerator : EbXMLSignatureGenerator
    {

        /// <summary>
        /// Namespace URI given to every xmldsig element created here: Signature, SignedInfo,
        /// SignatureValue, KeyInfo and their children.
        /// </summary>
        internal static String SignaturexmlNS = "http://www.w3.org/2000/09/xmldsig#";
        /// <summary>
        /// This URI is only written into the CanonicalizationMethod attribute. The bytes are
        /// actually produced by EbXMLCanonicalizer, and CreateDocument keeps comments so that they
        /// reach it.
        /// </summary>
        internal static String CanonicalizationMethodAlgorithm = "http://www.w3.org/TR/2001/REC-xml-c14n-20010315#WithComments";
        /// <summary>
        /// Used as the value of a plain attribute named "dsig" on the Object element, not as a
        /// namespace declaration.
        /// </summary>
        internal static String ObjectNS = "http://www.w3c.org/2000/09/xmldsig#Object";
        internal static String EncryptedDataNS = "http://www.w3.org/2001/04/xmlenc#";
        internal static String EncryptedDataType = "http://www.w3.org/2001/04/xmlenc#Element";
        internal static String KeyInfoNS = "http://www.w3.org/2000/09/xmldsig#";
        internal static String RetrievalMethodType = "http://www.w3.org/2001/04/xmlenc#EncryptedKey";
        internal static String EncryptedKeyNS = "http://www.w3.org/2001/04/xmlenc#";

        /// <summary>
        /// Supplies the certificate, digests and raw signatures for pinNo and slotNo, while
        /// algorithmUtils supplies the allowed algorithm lists and the policy checks.
        /// </summary>
        internal EbEncryptionUtils encryptionUtils;
        internal EbAlgorithmUtils algorithmUtils;

        /// <summary>
        /// Parsed input document. Every element created below belongs to it, and after the root
        /// swap it is what SerializeXml writes out.
        /// </summary>
        internal XmlDocument initDocument;
        /// <summary>
        /// Original root of the input. Its canonical form is what the Reference digest covers, and
        /// GenerateObject puts a deep copy of it into Object.
        /// </summary>
        internal XmlElement documentElement;
        /// <summary>
        /// New root that replaces documentElement in initDocument once the signature parts are
        /// built.
        /// </summary>
        internal XmlElement signedDocument;
        internal XmlElement signatureElement;
        internal XmlElement signedInfoElement;
        internal XmlElement signatureValueElement;
        internal XmlElement keyInfoElement;
        internal XmlElement objectElement;

        internal byte[] signData;
        /// <summary>
        /// Passed with slotNo to every encryptionUtils call that needs the certificate or the
        /// private key.
        /// </summary>
        internal String pinNo;
        internal int slotNo;
        /// <summary>
        /// When true, GenerateObject adds an empty xmlns attribute to Object. It is set through
        /// SetUseDefaultNamespace.
        /// </summary>
        internal bool useDefaultNamespace;

        /// <summary>
        /// URIs of the currently chosen signature and digest algorithms. They are set inside the
        /// selection loops, written into SignatureMethod and DigestMethod, and reset to null when a
        /// candidate fails.
        /// </summary>
        internal String signatureMethodAlgorithm;
        internal String digestMethodAlgorithm;

        /// <summary>
        /// Assigned in the parameterless GenerateSignature. GenerateKeyInfo reads issuer, serial,
        /// subject and raw bytes from it, so it must be set first.
        /// </summary>
        internal X509Certificate2 certificate;

        /// <summary>
        /// Only stores the two helpers. No certificate or token access happens until
        /// GenerateSignature.
        /// </summary>
        public EbXMLDomSignatureGenerator(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils)
        {
            this.encryptionUtils = argEncryptionUtils;
            this.algorithmUtils = argAlgorithmUtils;
        }

        /// <summary>
        /// This implementation returns exactly what the two-argument overload returns for the same
        /// data and PIN.
        /// </summary>
        public virtual EbXMLSignature GenerateSignature(byte[] argSignData, String argSignPin, String argId)
        {
            return GenerateSignature(argSignData, argSignPin);
        }

        /// <summary>
        /// Example: input &lt;Doc&gt;…&lt;/Doc&gt; comes out as &lt;SignedDocument&gt;&lt;Object
        /// Id="Res0" dsig="…"&gt;&lt;Doc&gt;…&lt;/Doc&gt;&lt;/Object&gt;&lt;Signature
        /// …&gt;…&lt;/Signature&gt;&lt;/SignedDocument&gt;. Input that is not well-formed XML fails
        /// in CreateDocument with a ComponentException.
        /// </summary>
        public EbXMLSignature GenerateSignature(byte[] argSignData, String argPinNo)
        {
            this.signData = argSignData;
            this.pinNo = argPinNo;

            // 文書生成
            initDocument = CreateDocument(argSignData);

            // エレメント取得
            documentElement = initDocument.DocumentElement;

            // SignatureElement生成
            signedDocument = initDocument.CreateElement("SignedDocument");

            // Signatureデータ生成
            GenerateSignature();

            // Object is appended before Signature, which fixes the serialized order.
            // EbXMLDomVerifier finds both elements by tag name, not by position.
            signedDocument.AppendChild(objectElement);
            signedDocument.AppendChild(signatureElement);

            // The parent of the root element is the XmlDocument itself. The old root must be
            // removed before appending because an XmlDocument accepts only one document element.
            // The signed digest is unaffected, since it was computed earlier and Object holds a
            // clone.
            XmlNode documentNode = documentElement.ParentNode;
            documentNode.RemoveChild(documentElement);
            documentNode.AppendChild(signedDocument);

            // シリアライズ
            byte[] xmlData = null;
            // Only IOException is wrapped here; any other exception from serialization reaches the
            // caller unchanged.
            try
            {
                xmlData = SerializeXml(initDocument, "UTF-8");
            }
            catch (IOException e)
            {
                throw CreateException("", e);
            }

            // Only the serialized bytes are filled in; the other four EbXMLSignature arguments are
            // null.
            return new EbXMLSignature(xmlData, null, null, null, null);
        }


        /// <summary>
        /// SignatureElementの生成
        /// </summary>
        internal virtual void GenerateSignature()
        {
            // エレメント生成
            signatureElement = initDocument.CreateElement("Signature", SignaturexmlNS);

            // 証明書から鍵長を取得
            int keyLength = 0;
            // The key length read from this certificate decides which signature algorithm
            // definitions can be used below. Device, login and certificate failures are each
            // rethrown as a ComponentException with an empty message.
            try
            {
                X509Certificate2 cert = new X509Certificate2(encryptionUtils.GetCertificate(pinNo, slotNo));

                keyLength = EbAlgorithmUtils.GetKeyLength(cert);

                // Kept in a field for GenerateKeyInfo, which runs after the algorithm loop.
                this.certificate = cert;
            }
            catch (EbEncryptionDeviceException e)
            {
                throw CreateException("", e);
            }
            catch (EbEncryptionLoginFailedException e)
            {
                throw CreateException("", e);
            }
            catch (CertificateException e)
            {
                throw CreateException("", e);
            }

            // 鍵生成アルゴリズム文字列生成
            string friendlyName = new Oid(certificate.GetKeyAlgorithm()).FriendlyName;

            // friendlyName turns the certificate's key-algorithm OID into a name, for example
            // "RSA" for an RSA key. ValidatePublicEncrypt rejects a name or key length outside the
            // allowed list with NoSuchAlgorithmException, which is wrapped before any signing
            // starts.
            List<EbAlgorithmDefine> signAlgorithmList = null;
            try
            {
                // CRYPTREC推奨暗号アルゴリズムへの準拠チェック①
                // 暗号アルゴリズムリスト取得と署名対象文書の鍵生成アルゴリズム文字列が暗号アルゴリズムリストに含まれているかのチェック
                this.algorithmUtils.ValidatePublicEncrypt(friendlyName, keyLength);

                // 署名アルゴリズム文字列一覧取得
                signAlgorithmList = this.algorithmUtils.GetSignAlgorithmList();
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException("", e);
            }

            // After the loop, digestAlgorithm doubles as the success flag: it is non-null only
            // when some candidate produced a signature. noSuch keeps the most recent failure for
            // the final exception.
            String digestAlgorithm = null;
            byte[] signatureValue = null;
            Exception noSuch = null;
            // Candidates are tried in list order, and the first with a matching key length whose
            // digest and signing succeed wins. Example: with a 2048-bit key and a list of
            // [1024-bit entry, 2048-bit entry], the first entry only records InvalidKeyException
            // and the second is used.
            foreach (EbAlgorithmDefine signAlgorithmDefine in signAlgorithmList)
            {
                //鍵長チェック
                if (keyLength != signAlgorithmDefine.GetKeyLength())
                {
                    // Recorded, not thrown. It only surfaces if no later candidate succeeds.
                    noSuch = new InvalidKeyException("keyLength=" + keyLength);
                    continue;
                }
                digestAlgorithm = signAlgorithmDefine.GetAlgorithm();
                // Must be set before GenerateSignedInfo, which copies it into SignatureMethod, so
                // the chosen algorithm URI becomes part of the signed SignedInfo bytes.
                signatureMethodAlgorithm = signAlgorithmDefine.GetXmlString();

                // 署名情報生成
                GenerateSignedInfo();

                // SignedInfo is rebuilt on every attempt, which recomputes the document digest.
                // Its canonical bytes are hashed with the candidate's digest algorithm, and that
                // hash, not the raw bytes, is handed to Sign.
                try
                {
                    // 正規化
                    byte[] signedInfoValue = Canonicalize(signedInfoElement);

                    // ダイジェスト生成
                    byte[] digest = encryptionUtils.GetDigest(signedInfoValue, signAlgorithmDefine.GetDigestAlgorithm());

                    // 署名生成
                    signatureValue = encryptionUtils.Sign(digest, pinNo, slotNo, digestAlgorithm);
                    // Leaving with digestAlgorithm still non-null is the condition checked after
                    // the loop. signedInfoElement then holds exactly the version that was signed.
                    break;
                }
                catch (NoSuchAlgorithmException e)
                {
                    // An unavailable algorithm only skips this candidate. Clearing both fields
                    // ensures that a list ending on such a failure leaves digestAlgorithm null.
                    noSuch = e;
                    digestAlgorithm = null;
                    signatureMethodAlgorithm = null;
                    continue;
                }
                catch (SignatureException e)
                {
                    // Every other failure stops the loop at once without trying further
                    // candidates. It is wrapped with the candidate's algorithm name as the
                    // message, and ComponentExceptions from GenerateSignedInfo are rewrapped by
                    // the last catch.
                    throw CreateException(digestAlgorithm, e);
                }
                catch (InvalidKeyException e)
                {
                    throw CreateException(digestAlgorithm, e);
                }
                catch (EbEncryptionDeviceException e)
                {
                    throw CreateException(digestAlgorithm, e);
                }
                catch (EbEncryptionLoginFailedException e)
                {
                    throw CreateException(digestAlgorithm, e);
                }
                catch (Exception e)
                {
                    throw CreateException(digestAlgorithm, e);
                }
            }
            // digestAlgorithm is null here when the list was empty, when every key length
            // differed, or when every candidate's algorithm was unavailable. noSuch is then the
            // last recorded cause, or null for an empty list.
            if (digestAlgorithm == null)
            {
                throw CreateException("", noSuch);
            }

            // 生成物付加
            signatureElement.AppendChild(signedInfoElement);

            //SignatureValueの生成
            GenerateSignatureValue(signatureValue);
            // SignedInfo was appended just before SignatureValue was generated; SignatureValue
            // follows it and KeyInfo comes next.
            signatureElement.AppendChild(signatureValueElement);

            //KeyInfoの生成
            GenerateKeyInfo();
            // GenerateKeyInfo depends on the certificate field set at the start of this method.
            // The Object built next is not added to Signature; the caller appends it to
            // SignedDocument.
            signatureElement.AppendChild(keyInfoElement);

            //Objectの生成
            GenerateObject();
        }


        /// <summary>
        /// 署名情報の生成
        /// </summary>
        internal void GenerateSignedInfo()
        {

            // 文書の正規化
            byte[] bxmlData = CanonicalizeData(documentElement);

            // The canonical bytes of the input root are computed once above, and the digest loop
            // below reuses them for each algorithm it tries.
            List<EbAlgorithmDefine> digestAlgorithmList = null;
            try
            {
                digestAlgorithmList = this.algorithmUtils.GetDigestAlgorithmList();
            }
            catch (NoSuchAlgorithmException e)
            {
                throw CreateException("", e);
            }

            // ダイジェスト生成
            byte[] digest = null;
            String digestAlgorithm = null;
            Exception noSuch = null;
            // The first digest algorithm that encryptionUtils can compute wins.
            // digestMethodAlgorithm follows it and is cleared whenever that algorithm turns out to
            // be unavailable.
            foreach (EbAlgorithmDefine digestAlgorithmDefine in digestAlgorithmList)
            {
                digestAlgorithm = digestAlgorithmDefine.GetAlgorithm();
                digestMethodAlgorithm = digestAlgorithmDefine.GetXmlString();
                try
                {
                    digest = encryptionUtils.GetDigest(bxmlData, digestAlgorithm);
                    break;
                }
                catch (NoSuchAlgorithmException e)
                {
                    noSuch = e;
                    digestAlgorithm = null;
                    digestMethodAlgorithm = null;
                    continue;
                }
            }
            // Thrown when no listed digest algorithm worked. If the list was empty, the cause is
            // null.
            if (digestAlgorithm == null)
            {
                throw CreateException("", noSuch);
            }

            // エレメント生成
            signedInfoElement = initDocument.CreateElement("SignedInfo", SignaturexmlNS);
            XmlElement canonicalizationMethodElement = initDocument.CreateElement("CanonicalizationMethod", SignaturexmlNS);
            canonicalizationMethodElement.SetAttribute("Algorithm", CanonicalizationMethodAlgorithm);
            XmlElement signatureMethodElement = initDocument.CreateElement("SignatureMethod", SignaturexmlNS);
            // signatureMethodAlgorithm is not chosen here; the calling loop must have set it
            // already.
            signatureMethodElement.SetAttribute("Algorithm", signatureMethodAlgorithm);
            XmlElement referenceElement = initDocument.CreateElement("Reference", SignaturexmlNS);
            // "#Res0" matches the Id that GenerateObject gives Object. The DigestValue is the
            // digest of the canonical input root, which Object carries as its child.
            referenceElement.SetAttribute("URI", "#Res0");
            XmlElement digestMethodElement = initDocument.CreateElement("DigestMethod", SignaturexmlNS);
            digestMethodElement.SetAttribute("Algorithm", digestMethodAlgorithm);
            XmlElement digestValueElement = initDocument.CreateElement("DigestValue", SignaturexmlNS);
            String digestValue = EbXMLBase64.Encode(digest);
            digestValueElement.AppendChild(initDocument.CreateTextNode(digestValue));

            // The Reference holds only DigestMethod and DigestValue; no Transforms element is
            // written.
            referenceElement.AppendChild(digestMethodElement);
            referenceElement.AppendChild(digestValueElement);

            signedInfoElement.AppendChild(canonicalizationMethodElement);
            signedInfoElement.AppendChild(signatureMethodElement);
            signedInfoElement.AppendChild(referenceElement);
        }


        /// <summary>
        /// 署名値の生成
        /// </summary>
        internal void GenerateSignatureValue(byte[] argSignatureValue)
        {
            // ドキュメント取得
            XmlDocument document = signedInfoElement.OwnerDocument;

            // エレメント生成
            signatureValueElement = document.CreateElement("SignatureValue", SignaturexmlNS);
            // signedInfoElement must already exist, because its owner document (initDocument)
            // creates the element. The raw signature bytes are stored as Base64 text.
            String signatureValue = EbXMLBase64.Encode(argSignatureValue);
            signatureValueElement.AppendChild(document.CreateTextNode(signatureValue));
        }


        /// <summary>
        /// PublicKeyの情報生成
        /// </summary>
        internal virtual void GenerateKeyInfo()
        {
            // エレメント生成
            keyInfoElement = initDocument.CreateElement("KeyInfo", SignaturexmlNS);
            // Builds KeyValue/RSAKeyValue(Modulus, Exponent) and
            // X509Data(X509IssuerSerial(X509IssuerName, X509IssuerSerialNumber), X509SubjectName,
            // X509Certificate). Text is filled in below only for the X509Data children.
            XmlElement keyValueElement = initDocument.CreateElement("KeyValue", SignaturexmlNS);
            XmlElement rsaKeyValueElement = initDocument.CreateElement("RSAKeyValue", SignaturexmlNS);
            XmlElement modulusKeyElement = initDocument.CreateElement("Modulus", SignaturexmlNS);
            XmlElement exponentElement = initDocument.CreateElement("Exponent", SignaturexmlNS);

            rsaKeyValueElement.AppendChild(modulusKeyElement);
            rsaKeyValueElement.AppendChild(exponentElement);

            keyValueElement.AppendChild(rsaKeyValueElement);

            XmlElement x509DataElement = initDocument.CreateElement("X509Data", SignaturexmlNS);
            XmlElement x509IssuerSerialElement = initDocument.CreateElement("X509IssuerSerial", SignaturexmlNS);
            XmlElement x509IssuerNameElement = initDocument.CreateElement("X509IssuerName", SignaturexmlNS);
            XmlElement x509IssuerSerialNumberElement = initDocument.CreateElement("X509IssuerSerialNumber", SignaturexmlNS);
            XmlElement x509SubjectNameElement = initDocument.CreateElement("X509SubjectName", SignaturexmlNS);
            XmlElement x509CertificateElement = initDocument.CreateElement("X509Certificate", SignaturexmlNS);


            x509IssuerSerialElement.AppendChild(x509IssuerNameElement);
            x509IssuerSerialElement.AppendChild(x509IssuerSerialNumberElement);

            x509DataElement.AppendChild(x509IssuerSerialElement);
            x509DataElement.AppendChild(x509SubjectNameElement);
            x509DataElement.AppendChild(x509CertificateElement);

            keyInfoElement.AppendChild(keyValueElement);
            keyInfoElement.AppendChild(x509DataElement);

            //証明書の発行者
            String issuer = certificate.Issuer;
            x509IssuerNameElement.AppendChild(initDocument.CreateTextNode(issuer));

            //発行時のシリアルNoを取得
            String serialNo = new BigInteger(certificate.GetSerialNumber()).ToString();

            // GetSerialNumber returns the serial bytes little-endian, which is the byte order
            // System.Numerics.BigInteger reads. Example: bytes {0x01, 0x02} give 0x0201, written
            // as "513".
            x509IssuerSerialNumberElement.AppendChild(initDocument.CreateTextNode(serialNo));

            //署名に使われた証明書の発行先
            String subject = certificate.Subject;
            x509SubjectNameElement.AppendChild(initDocument.CreateTextNode(subject));
            try
            {
                //署名に使われた証明書のBase64文字列表現
                String cert = EbXMLBase64.Encode(certificate.GetRawCertData());
                // The full DER certificate is stored as Base64. The verifier decodes this text and
                // prefers it to RSAKeyValue.
                x509CertificateElement.AppendChild(initDocument.CreateTextNode(cert));
            }
            catch (Org.BouncyCastle.Security.Certificates.CertificateEncodingException e)
            {
                throw CreateException(certificate + "", e);
            }
        }


        /// <summary>
        /// Objectの生成
        /// </summary>
        internal void GenerateObject()
        {
            // エレメント生成
            objectElement = initDocument.CreateElement("Object");
            // Created without a namespace URI. The Id "Res0" is the target of the Reference URI.
            objectElement.SetAttribute("Id", "Res0");
            if (useDefaultNamespace)
            {
                // Adds an empty default-namespace attribute. EbXMLDomVerifier.RetryVerifyElement
                // adds the same attribute to Object elements inside the payload when the first
                // verification fails.
                objectElement.SetAttribute("xmlns", "");
            }
            objectElement.SetAttribute("dsig", ObjectNS);
            // A deep clone is used so that GenerateSignature can later detach the original root
            // without emptying Object.
            objectElement.AppendChild(documentElement.CloneNode(true));
        }


        /// <summary>
        /// Dataの正規化
        /// </summary>
        internal virtual byte[] CanonicalizeData(XmlElement argElement)
        {
            //正規化
            byte[] data = null;
            try {
                // Any failure becomes a ComponentException whose message is the element's ToString
                // text. Overriding this method changes the bytes that the Reference digest covers.
                data = Canonicalize(argElement);
            }
            catch (Exception e) {
                throw CreateException(argElement + "", e);
            }
            return data;
        }


        /// <summary>
        /// 文書の正規化
        /// </summary>
        internal byte[] Canonicalize(XmlElement argElement)
        {
            EbXMLCanonicalizer canonicalizer = new EbXMLCanonicalizer();
            // A new canonicalizer is made per call. Failures are not wrapped here; in the signing
            // loop the general catch wraps them.
            return canonicalizer.Canonicalize(argElement);
        }


        /// <summary>
        /// XMLをシリアライズを行う
        /// </summary>
        public virtual byte[] SerializeXml(XmlDocument argDocument, String argEncode)
        {
            EbXMLCanonicalizer canonicalizer = new EbXMLCanonicalizer();
            // Only the document element is handed to the canonicalizer, with argEncode passed
            // through as the output encoding name.
            return canonicalizer.SerializeXml(argDocument.DocumentElement, (String)argEncode);
        }


        /// <summary>
        /// Documentの生成
        /// </summary>
        internal virtual XmlDocument CreateDocument(byte[] argData)
        {
            try
            {
                XmlDocument originalDocument = new XmlDocument();
                MemoryStream reader = new MemoryStream(argData);
                XmlReaderSettings settings = new XmlReaderSettings();

                // Whitespace and comments are kept so the digested canonical bytes follow the
                // input as written. DTDs are parsed, but with a null XmlResolver no external
                // resource is fetched. Any parse failure, including null data, is wrapped below.
                settings.ValidationType = ValidationType.None;
                settings.IgnoreWhitespace = false;
                settings.IgnoreComments = false;
                settings.DtdProcessing = DtdProcessing.Parse;
                settings.XmlResolver = null;

                XmlReader xmlReader = XmlReader.Create(reader, settings);

                originalDocument.PreserveWhitespace = true;
                originalDocument.Load(xmlReader);
                return originalDocument;
            }
            catch (Exception e)
            {
                throw CreateException("", e);
            }
        }


        /// <summary>
        /// 署名用 ILogger Exception 生成
        /// </summary>
        internal jp.or.telredor.ebidfw.common.exception.ComponentException CreateException(String argMessage, Exception argThrowable)
        {
            // The message goes to EbEncryptionMessage together with the runtime class name, which
            // is the subclass name when subclassed.
            return EbEncryptionMessage.CreateException(argMessage, this.GetType().Name, argThrowable);
        }

        /// <summary>
        /// Object要素のxmlns属性生成設定
        /// true:xmlns属性を生成を行う。
        /// false:xmlns属性を生成を行わない。
        /// </summary>
        public void SetUseDefaultNamespace(bool argUseDefaultNamespace)
        {
            // Only affects Object elements built afterwards, so it must be called before
            // GenerateSignature.
            this.useDefaultNamespace = argUseDefaultNamespace;
        }
    }
}

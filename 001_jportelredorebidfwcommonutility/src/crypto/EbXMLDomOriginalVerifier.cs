/*
 * Verifies an XML document carrying a Base64-encoded attached file in an "Attach-file" element.
 * Verify parses the data and checks each Signature element that has an xmlns attribute against the
 * issuer certificate. It succeeds only when at least one such signature was checked, all checked
 * ones passed, and an Attach-file element exists. Success sets isVerify, which GetObjectData and
 * GetId both require; they then return the decoded file bytes and the element's name attribute.
 */
using System;
using System.Xml;
using System.Xml.Xsl;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Asn1.Ocsp;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using log4net;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{

	/// <summary>
	/// 付属(実)データ署名要素の検証クラスの初期化
	/// </summary>
	public class EbXMLDomOriginalVerifier : EbXMLDomVerifier
	{
        /// <summary>
        /// EbXMLDomOriginalVerifierクラスのコンストラクタ
        /// </summary>
        /// <param name="argEncryptionUtils">暗号情報ユーティリティ</param>
        /// <param name="argAlgorithmUtils">アルゴリズムユーティリティ</param>
        public EbXMLDomOriginalVerifier(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils) : base(argEncryptionUtils, argAlgorithmUtils)
        {
		}

        /// <summary>
        /// EbXMLDomOriginalVerifierクラスのコンストラクタ
        /// </summary>
        /// <param name="argEncryptionUtils">暗号情報ユーティリティ</param>
        /// <param name="argAlgorithmUtils">アルゴリズムユーティリティ</param>
        /// <param name="argVerifyCert">証明書の検証を行う場合：true、行わない場合：false</param>
        public EbXMLDomOriginalVerifier(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils, bool argVerifyCert) : base(argEncryptionUtils, argAlgorithmUtils, argVerifyCert)
        {
		}

        /// <summary>
        /// 署名要素の内容を検証する
        /// </summary>
        /// <param name="argSignedData">署名要素を含んだデータ</param>
        /// <param name="argIssuerCert">主体者証明書</param>
        /// <returns>検証結果</returns>
        public override bool Verify(byte[] argSignedData, byte[] argIssuerCert)
        {

            // 署名を含んだデータのDOM
            isVerify = false;
            // isVerify is reset before parsing, so an exception or any early return leaves the
            // getters throwing.
            initDocument = CreateDocument(argSignedData);

            // ドキュメント要素
            documentElement = initDocument.DocumentElement;

            // データ要素
            dataElement = (XmlElement)documentElement.GetElementsByTagName(GetDataTagName()).Item(0);

            // Signatureのリストを取得
            XmlNodeList signatureList = documentElement.GetElementsByTagName("Signature");
            int verifiedCount = 0;
            for (int i = 0; i < signatureList.Count; i++)
            {

                // XMLの署名要素を取得
                XmlElement signatureElement = (XmlElement)signatureList[i];

                // 署名要素がxmlns属性を持つ場合、
                if (signatureElement.HasAttribute("xmlns"))
                {
                    // The first failing signature ends verification with false; later signatures
                    // are not checked.
                    if (!VerifyElement(signatureElement, argIssuerCert))
                    {
                        return this.isVerify;
                    }
                    verifiedCount++;
                }
            }

            // 検証した署名要素がない場合、
            if (verifiedCount == 0 || dataElement == null)
            {
                return this.isVerify;
            }

            isVerify = true;
            return this.isVerify;
        }

        /// <summary>
        /// 署名要素を検証した結果のデータを取得する
        /// </summary>
        /// <returns>署名要素を検証した結果のデータ</returns>
        public override byte[] GetObjectData()
        {

            // 署名検証前の場合、
            if (!isVerify)
            {
                // Valid only after a successful Verify on this instance.
                throw new Exception("署名検証が行われていません。");
            }

            // データ要素を正準化して取得
            return CanonicalizeData(dataElement);
        }

        /// <summary>
        /// データ要素のIDを取得する
        /// </summary>
        /// <returns>データ要素のname属性の値</returns>
        public String GetId()
        {

            // 署名検証前の場合、
            if (!isVerify)
            {
                // GetAttribute returns an empty string when the Attach-file element has no name
                // attribute.
                throw new Exception("署名検証が行われていません。");
            }

            // データ要素のname属性を取得
            return dataElement.GetAttribute("name");
        }

        /// <summary>
        /// 署名対象データを格納する要素のタグ名を取得する
        /// </summary>
        /// <returns>署名対象データを格納する要素のタグ名</returns>
        internal override string GetDataTagName()
        {
            // Overrides the base tag name so the lookup in Verify targets the Attach-file element.
            return "Attach-file";
        }

        /// <summary>
        /// データ要素を正準化して取得する
        /// </summary>
        /// <param name="argElement">XML要素</param>
        /// <returns>正準化した結果のバイナリデータ</returns>
        internal override byte[] CanonicalizeData(XmlElement argElement)
        {
            // Instead of canonicalizing XML, this Base64-decodes the value of the element's first
            // child, which must be a text node holding the encoded file.
            return EbXMLBase64.Decode(argElement.FirstChild.Value);
        }
	}
}

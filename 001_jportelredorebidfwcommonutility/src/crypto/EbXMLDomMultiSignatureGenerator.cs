/*
 * Adds a signature to a document that may already carry signatures. CreateDocument parses the
 * input and remembers its Signature elements. If there are any, it replaces the SignedDocument
 * element with the first child of the Object element, so the new signature covers that content.
 * SerializeXml then deep-imports the remembered Signature elements into the new document and
 * appends them under its root before the base serialization. CreateDocument must therefore run
 * before SerializeXml on the same instance for old signatures to be carried over.
 */
using System;
using System.Xml;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{

    /// <summary>
    /// 複数署名の署名情報作成クラスの実装
    /// </summary>
    public class EbXMLDomMultiSignatureGenerator : EbXMLDomSignatureGenerator
    {
        /** 過去の署名情報リストのDOM要素 */
        private XmlNodeList oldSignatureList;
        /// <summary>
        /// EbXMLDomMultiSignatureGeneratorクラスのコンストラクタ
        /// </summary>
        /// <param name="argEncryptionUtils">暗号情報ユーティリティ</param>
        /// <param name="argAlgorithmUtils">アルゴリズムユーティリティ</param>
        public EbXMLDomMultiSignatureGenerator(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils) : base(argEncryptionUtils, argAlgorithmUtils)
        {
        }

        /// <summary>
        /// ドキュメント情報を作成する
        /// </summary>
        /// <param name="argDocument">DOMのドキュメントオブジェクト</param>
        /// <param name="argEncode">ドキュメント情報を保持しているバイト列のエンコード</param>
        /// <returns>ドキュメント情報を保持したバイト列</returns>
        public override byte[] SerializeXml(XmlDocument argDocument, string argEncode)
        {

            // 過去の署名情報を付け加える
            if (oldSignatureList != null)
            {

                // ImportNode with deep=true is needed because nodes from the parsed input document
                // cannot be appended to a different XmlDocument directly.
                XmlElement root = argDocument.DocumentElement;
                for (int i = 0; i < oldSignatureList.Count; i++)
                {
                    XmlNode newNode = argDocument.ImportNode(oldSignatureList.Item(i), true);
                    root.AppendChild(newNode);
                }
            }

            return base.SerializeXml(argDocument, argEncode);
        }

        /// <summary>
        /// DomのDocument情報を生成する
        /// </summary>
        /// <param name="argData">ドキュメント情報を保持しているバイト列</param>
        /// <returns>Domのドキュメント情報</returns>
        internal override XmlDocument CreateDocument(byte[] argData)
        {
            XmlDocument initDocument = base.CreateDocument(argData);

            // ドキュメント要素
            XmlElement documentElement = initDocument.DocumentElement;

            // 過去の署名情報を含んだ署名要素を取得
            oldSignatureList = documentElement.GetElementsByTagName("Signature");

            // Object要素を取得
            XmlElement dataElement = (XmlElement)documentElement.GetElementsByTagName(GetDataTagName()).Item(0);

            // 過去の署名情報を含んだ署名要素がある場合、
            if ((oldSignatureList != null) && (oldSignatureList.Count > 0))
            { // 署名要素を差し替える

                // For ReplaceChild on the document to succeed, SignedDocument must be the
                // document's root. Example: a root SignedDocument holding Object with content C
                // and two Signature elements becomes a document whose root is C; the two
                // signatures are re-added later in SerializeXml.
                XmlElement document = (XmlElement)initDocument.GetElementsByTagName("SignedDocument").Item(0);

                // Object要素内に含まれるSignedDocument要素に置き換える
                initDocument.ReplaceChild(dataElement.ChildNodes.Item(0), document);
            }
            return initDocument;
        }

        /// <summary>
        /// 署名対象データを格納する要素のタグ名を取得する
        /// </summary>
        /// <returns>署名対象データを格納する要素のタグ名</returns>
        internal string GetDataTagName()
        {
            // Name of the element whose first child becomes the new root when earlier signatures
            // exist.
            return "Object";
        }

    }

}

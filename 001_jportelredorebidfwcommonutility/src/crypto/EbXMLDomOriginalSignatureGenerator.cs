/*
 * Signs raw byte data by wrapping it as Base64 in an Object element with an Attach-file child,
 * instead of signing canonical XML. The three-argument GenerateSignature stores the attachment
 * name before the base signing flow runs. CreateDocument writes that name into Attach-file, and
 * CanonicalizeData hands the raw bytes on for digesting. GenerateSignature then fills a copy of
 * the document element with the Base64 text.
 */
using System;
using System.Text;
using System.Xml;

/// <summary>ETax独自XML署名用SignatureGeneratorです。
///
/// </summary>
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>EbXMLDomOriginalSignatureGeneratorクラス
	///
	/// 作成日: 2005/09/02
	/// </summary>
	public class EbXMLDomOriginalSignatureGenerator : EbXMLDomSignatureGenerator
	{
		/// <summary>
		/// Keeps its value between calls; a call to the two-argument overload reuses the previous
		/// name, or the empty one.
		/// </summary>
		private String id = "";

		public EbXMLDomOriginalSignatureGenerator(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils)
			: base(argEncryptionUtils, argAlgorithmUtils)
		{
		}

		/// <summary>EbXMLDomOriginalからのXML電子署名の作成。XML署名情報を作成
		/// し返す。
		/// </summary>
		/// <param name="argSignData">署名を行うDATAオブジェクト。</param>
		/// <param name="argSignPin">署名を行うPIN番号。</param>
		/// <param name="argId">署名を行うオブジェクトのid。</param>
		/// <returns>署名情報のXmlDocumentオブジェクト</returns>
		/// <exception cref="EbEncryptionDeviceException">
		/// XmlException処理中に予期しない例外が発生した場合に送出。</exception>
		/// <exception cref="EbXMLGenerateException">
		/// 処理中に予期しない例外が発生した場合に送出。</exception>
		/// <exception cref="EbIllegalDataFormatException">
		/// 署名を行う必要データがない場合送出。</exception>
		/// <exception cref="EbEncryptionLoginFailedException">
		/// 署名エラー場合に送出。</exception>
		public override EbXMLSignature GenerateSignature(byte[] argSignData, String argSignPin, String argId)
		{
			// Must be set before the base overload runs, because CreateDocument reads it when it
			// builds the document.
			id = argId;

			return GenerateSignature(argSignData, argSignPin);
		}

		/// <summary>XML署名情報を作成し、署名データをBASE64エンコードして
		/// Object要素に格納する。
		/// </summary>
		/// <exception cref="NoSuchAlgorithmException">NoSuchAlgorithmException</exception>
		internal override void GenerateSignature()
		{
			base.GenerateSignature();

			// encode base64
			String tmpStr = EbXMLBase64.Encode(signData);

			// The deep copy receives the Base64 text in its first child. That child is Attach-file
			// because CreateDocument writes no whitespace between the two tags.
			objectElement = (XmlElement)documentElement.CloneNode(true);
			((XmlElement)objectElement.ChildNodes.Item(0)).AppendChild(initDocument.CreateTextNode(tmpStr));
		}

		/// <summary>タグ正規化処理を行う。Attach-file正規化実行のため、本メソッドのオーバーライド.</summary>
		/// <param name="argElement">
		/// 正規化を行うタグ</param>
		/// <returns>
		/// 署名対象データのbyte配列</returns>
		internal override byte[] CanonicalizeData(XmlElement argElement)
		{
			// The element argument is ignored, so the signed bytes are exactly the caller's data.
			return signData;
		}

		/// <summary>署名情報づけを行うドキュメントオブジェクトを生成します。
		/// ドキュメントはObject要素をルート要素とし、その直下に
		/// 空のAttach-file要素を持つＸＭＬドキュメントとなります。
		/// </summary>
		/// <param name="argData">署名を行うDATAオブジェクト。</param>
		/// <returns>署名情報づけを行うドキュメントオブジェクト</returns>
		internal override XmlDocument CreateDocument(byte[] argData)
		{
			StringBuilder tmpBuffer = new StringBuilder();

			tmpBuffer.Append("<?xml version=\"1.0\" encoding=\"UTF-8\"?>");
			tmpBuffer.Append("<Object Id=\"Res0\">");
			tmpBuffer.Append("<Attach-file encoding=\"BASE64\" name=\"");
			// Escaping stops quotes, ampersands and angle brackets in the name from breaking the
			// attribute.
			tmpBuffer.Append(System.Security.SecurityElement.Escape(id));
			tmpBuffer.Append("\">");
			tmpBuffer.Append("</Attach-file>");
			tmpBuffer.Append("</Object>");


			// The wrapper is encoded as UTF-8, which matches its own declaration.
			return base.CreateDocument(Encoding.UTF8.GetBytes(tmpBuffer.ToString()));
		}
	}
}

using System;
using System.IO;
using System.Text;

using System.Xml;
using System.Xml.Xsl;

namespace jp.or.telredor.ebidfw.common.utility.xml {

	/// <summary>
	/// [部 品 名] XSLT変換機能クラス
	/// 
	/// [概  要] XSLT変換機能クラス
	///
	/// </summary>
	public class XsltTransformer {

		/// <summary>
		/// XSLTで変換を行う（Document 限定）
		/// </summary>
		/// <param name="xsltPath">変換パス</param>
		/// <param name="inputDocument">変換対象 Document</param>
		/// <returns>変換結果 Document</returns>
		/// <exception cref="System.Xml.Xsl.XsltException">Document の作成に失敗した場合。</exception>
		/// <seealso cref="System.Xml.Xsl.XsltException"/>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static XmlDocument Transform(String xsltPath, XmlDocument inputDocument) {
			// The stylesheet reader is read once by a Transform call, so the retry opens it anew;
			// the reader in use is closed at the end.
			XmlReader   xslt   = XmlReader.Create(xsltPath);
			XmlReader   input  = new XmlNodeReader(inputDocument);

			MemoryStream   result   = new MemoryStream();

			try{
				Transform(xslt, input, result);
			}catch(Exception e){
				// On failure, text nodes with null data are removed from the caller's document and
				// the transform runs once more; a second failure is thrown to the caller.
				XmlUtils.WarningLog("XsltTransformer", "transform", e.GetType().Name + " has occurred while transforming XML, removing null text node and retry transforming.");
				XmlUtils.RemoveNullTextNode(inputDocument);
				input   = new XmlNodeReader(inputDocument);
				result  = new MemoryStream();
				xslt.Close();
				xslt    = XmlReader.Create(xsltPath);

				Transform(xslt, input, result);
			}finally{
				xslt.Close();
			}

			XmlDocument document   = new XmlDocument();
			// Rewinds so the transform output can be read from the start.
			result.Seek(0, SeekOrigin.Begin);
			document.Load(result);

			return document;
		}

		/// <summary>
		/// XSLTで変換を行う
		/// </summary>
		/// <param name="xslt">変換に使うXSLT</param>
		/// <param name="input">変換対象XML</param>
		/// <param name="result">変換結果</param>
		/// <exception cref="System.Xml.Xsl.XsltException">Document の作成に失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlReader"/>
		/// <seealso cref="System.Xml.Xsl.XslCompiledTransform"/>
		/// <seealso cref="System.Xml.Xsl.XsltException"/>
		///
		public static void Transform(XmlReader xslt, XmlReader input, MemoryStream result) {
			try{
				XslCompiledTransform transform1   = new XslCompiledTransform();
				transform1.Load(xslt);
				transform1.Transform(input, null, result);
			}catch(Exception e){
				// Every error, including a stylesheet that fails to load, is rethrown as
				// XsltException with the original as its inner exception.
				throw new XsltException(e.Message, e);
			}
		}

		/// <summary>
		/// XSLTで変換を行う
		/// </summary>
		/// <param name="argXslt">変換に使うXSLT</param>
		/// <param name="argXml">変換対象XML</param>
		/// <param name="argEncode">エンコード方式</param>
		/// <exception cref="System.Xml.Xsl.XsltException">Transformに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlReader"/>
		/// <seealso cref="System.Xml.Xsl.XslCompiledTransform"/>
		/// <seealso cref="System.Xml.Xsl.XsltException"/>
		///
		public static String Transform(string argXslt , byte[] argXml , String argEncode) {

			// 変換処理
			XslCompiledTransform transform1   = new XslCompiledTransform();
			// argXslt is a path or URI to the stylesheet, not the stylesheet text.
			transform1.Load(argXslt);
			MemoryStream output1   = new MemoryStream();

			XmlReader buffer1   = XmlReader.Create(new MemoryStream(argXml));
			transform1.Transform(buffer1, null, output1);

			// 変換後XMLを文字列に直す
			return Encoding.GetEncoding(argEncode).GetString(output1.ToArray());
		}
	}
}

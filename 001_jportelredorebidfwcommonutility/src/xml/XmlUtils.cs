using System;
using System.IO;
using System.Text;
using System.Xml;

using jp.or.telredor.ebidfw.common.exception;

namespace jp.or.telredor.ebidfw.common.utility.xml {

	/// <summary>
	/// [部 品 名] XML操作機能クラス
	/// 
	/// [概  要] XML操作機能クラス
	///
	/// </summary>
	public class XmlUtils {

		static log4net.ILog logger =
			log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		/// <summary>
		/// 空の Document を作成します。
		/// </summary>
		/// <returns>作成した空の Document</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static XmlDocument CreateDocument() {
			return new XmlDocument();
		}

		/// <summary>
		/// 入力ストリームから Document を作成します。
		/// </summary>
		/// <param name="inStream">入力ストリーム</param>
		/// <returns>作成した Document</returns>
		/// <exception cref="System.IO.IOException">Document の作成に失敗した場合。</exception>
		/// <seealso cref="System.IO.FileStream"/>
		///
		public static XmlDocument CreateDocument(FileStream inStream) {

			if(inStream == null) {
				throw new IOException("FileStream が null です。");
			}

			MemoryStream bos = new MemoryStream();

			try{
				// Rewinds first, so the whole file is read whatever position the stream was at.
				inStream.Seek(0, SeekOrigin.Begin);
				inStream.CopyTo(bos);

				// An empty file is rejected before parsing, so it fails with a clear message and
				// never reaches the XML parser.
				if(bos.Length <= 0) {
					throw new IOException("XmlUtils:input stream is empty.");
				}

				return CreateDocument(bos.ToArray());

			}catch(Exception e){
				// Every failure, including the empty-file case above, is rethrown as IOException
				// carrying only the message.
				throw new IOException(e.Message);
			}finally{
				bos.Close();
			}
		}

		/// <summary>
		/// 配列データから Document を作成します。
		/// </summary>
		/// <param name="bytes">バイト配列</param>
		/// <returns>作成した Document</returns>
		/// <exception cref="System.IO.IOException">Document の作成に失敗した場合。</exception>
		///
		public static XmlDocument CreateDocument(byte[] bytes) {

			// JIS X 0201制御文字の置き換え
			int buffeSize = bytes.Length;
			// Edits the caller's array in place: control bytes other than TAB, LF, CR and ESC
			// become a space, and form feed becomes LF, because XML 1.0 does not allow those
			// control characters.
			for(int i=0; i<buffeSize; i++) {
				if(bytes[i] >= 0 && bytes[i] < 32) {  // JIS X 0201制御文字
					switch(bytes[i]) {
						case 0x09: // TAB
							break;
						case 0x0a: // LF
							break;
						case 0x0d: // CR
							break;
						// ESC is kept because JIS-encoded text uses it in its escape sequences.
						case 0x1b: // ESC
							break;
						case 0x0c: // 改ページ
							bytes[i] = 0x0a; // 0x0a:改行
							break;
						default:
							bytes[i] = 0x20; // 0x20:空白
							break;
					}
				}
			}

			MemoryStream stream = new MemoryStream(bytes);
			// XML解析
			XmlDocument document    = new XmlDocument();
			XmlReaderSettings setting = new XmlReaderSettings();
			setting.ValidationType      = ValidationType.None;
			setting.IgnoreWhitespace    = false;
			setting.IgnoreComments      = false;
			// A DTD is parsed, but with no resolver no external entity or external DTD is fetched.
			setting.DtdProcessing       = DtdProcessing.Parse;
			setting.XmlResolver         = null;	// 外部実体参照を解決しない

			XmlReader    xmlReader   = XmlReader.Create(stream, setting);

			try{
				document.Load(xmlReader);
			}catch(XmlException e){
				// Only XmlException is wrapped here; other exceptions thrown by Load pass through
				// unchanged.
				throw new IOException("XmlUtils:document is null!!", e);
			}
			return document;
		}

		/// <summary>
		/// 文字列から Document を作成します。
		/// </summary>
		/// <param name="str">文字列</param>
		/// <returns>作成した Document</returns>
		/// <exception cref="System.IO.IOException">Document の作成に失敗した場合。</exception>
		///
		public static XmlDocument CreateDocument(String str) {
			// Strings are always sent to the parser as UTF-8 bytes, so an encoding named in the
			// XML declaration must agree with UTF-8.
			return CreateDocument(Encoding.UTF8.GetBytes(str));
		}

		/// <summary>
		/// 要素作成
		/// </summary>
		/// <param name="document">ドキュメント</param>
		/// <param name="tagName">タグ名</param>
		/// <param name="data">データ</param>
		/// <returns>作成した要素</returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static XmlElement CreateElementWithText(XmlDocument document, String tagName, String data) {

			XmlElement element = document.CreateElement(tagName);
			if(data != null) {
				XmlText text = document.CreateTextNode(data);
				element.AppendChild(text);
			}

			return element;
		}

		/// <summary> 与えられた Document の複製を返します。 </summary>
		///
		/// <param name="argDocument"> 複製元の Document </param>
		/// <returns> 複製後の Document </returns>
		/// <exception cref="System.IO.IOException">Document の作成に失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static XmlDocument DeepCopy(XmlDocument argDocument) {
			if(argDocument == null) return null;

			// The copy is made by serializing and parsing again, so it goes through the
			// control-character replacement in CreateDocument.
			return CreateDocument(SerializeXml(argDocument, "UTF-8", false));
		}

		/// <summary> 与えられた Element の複製を返します。 </summary>
		///
		/// <param name="argElement"> 複製元の Element </param>
		/// <returns> 複製後の Element </returns>
		/// <exception cref="System.IO.IOException">Document の作成に失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static XmlElement DeepCopy(XmlElement argElement) {
			if(argElement == null) return null;
			// The copied element is the root of a new document and is not part of the original
			// document.
			return CreateDocument(SerializeXml(argElement, "UTF-8", false)).DocumentElement;
		}

		/// <summary>
		/// Documentをストリームにシリアライズ
		/// </summary>
		/// <param name="document">ドキュメント</param>
		/// <param name="os">出力ストリーム</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <param name="doIndent">インデントするか</param>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static void SerializeXml(XmlDocument document, MemoryStream os, String encode, bool doIndent) {
			if(document == null){
				throw new ArgumentNullException("document is null.");
			}
			try{
				XmlWriterSettings  settings = new XmlWriterSettings();
				// Throws for an unknown encoding name; the exception is turned into IOException
				// below.
				settings.Encoding               = Encoding.GetEncoding(encode);
				if(settings.Encoding is UTF8Encoding){
					// Encoding.GetEncoding("UTF-8") adds a byte order mark, so it is replaced to
					// keep the output free of a BOM.
					settings.Encoding           = new UTF8Encoding(false);	// UTF-8文字コードを指定する際、BOMの付加を抑制
				}
				settings.Indent                 = doIndent;
				// Fragment conformance lets the writer output a document or a node without
				// requiring a single root element.
				settings.ConformanceLevel       = ConformanceLevel.Fragment;

				XmlWriter       xmlWriter = XmlWriter.Create(os, settings);
				// A declaration is written from a copy that names the output encoding, so the
				// bytes and the declaration agree and the caller's document stays unchanged.
				if(document.FirstChild is XmlDeclaration){
					document = (XmlDocument)document.CloneNode(true);
					((XmlDeclaration)document.FirstChild).Encoding = encode;
				}
				document.WriteTo(xmlWriter);
				xmlWriter.Flush();
				xmlWriter.Close();
			}catch(ArgumentNullException e){
				throw new IOException(e.Message);
			}catch(Exception e){
				throw new IOException(e.Message);
			}
		}

		/// <summary>
		/// DocumentをXMLにシリアライズ
		/// </summary>
		/// <param name="document">ドキュメント</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <param name="doIndent">インデントするか</param>
		/// <returns>ネットワーク用データを返す</returns>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static byte[] SerializeXml(XmlDocument document, String encode, bool doIndent) {
			MemoryStream os = null;
			byte[] ret = null;
			try{
				os = new MemoryStream();

				SerializeXml(document, os, encode, doIndent);
				ret = os.ToArray();

			}finally{
				if(os != null) os.Close();
			}
			return ret;
		}

		/// <summary>
		/// DocumentをXML文字列にシリアライズ
		/// </summary>
		/// <param name="document">ドキュメント</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <param name="doindent">インデントするか</param>
		/// <returns>シリアライズしたXML</returns>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SerializeXmlToString(XmlDocument document, String encode, bool doindent) {
			byte[] data = SerializeXml(document, encode, doindent);
			return Encoding.GetEncoding(encode).GetString(data);
		}

		/// <summary>
		/// DocumentをXML文字列にシリアライズ（エンコード指定のみ）
		/// </summary>
		/// <param name="document">ドキュメント</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <returns>シリアライズしたXML</returns>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SerializeXmlToString(XmlDocument document, String encode) {
			return SerializeXmlToString(document, encode, false);
		}

		/// <summary> 与えられた Element をストリームにシリアライズ </summary>
		///
		/// <param name="element">エレメント</param>
		/// <param name="os">出力ストリーム</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <param name="doIndent">インデントするか</param>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static void SerializeXml(XmlElement element, MemoryStream os, String encode, bool doIndent) {
			if(element == null){
				throw new ArgumentNullException("element is null.");
			}
			try{
				XmlWriterSettings  settings = new XmlWriterSettings();
				settings.Encoding               = Encoding.GetEncoding(encode);
				if(settings.Encoding is UTF8Encoding){
					settings.Encoding           = new UTF8Encoding(false);	// UTF-8文字コードを指定する際、BOMの付加を抑制
				}
				settings.Indent                 = doIndent;
				// The element form omits the XML declaration; the document form writes the
				// document's declaration with the output encoding.
				settings.OmitXmlDeclaration     = true;
				settings.ConformanceLevel       = ConformanceLevel.Fragment;

				XmlWriter       xmlWriter = XmlWriter.Create(os, settings);
				element.WriteTo(xmlWriter);
				xmlWriter.Flush();
				xmlWriter.Close();
			}catch(ArgumentNullException e){
				throw new IOException(e.Message);
			}catch(Exception e){
				throw new IOException(e.Message);
			}
		}

		/// <summary> 与えられた Element をシリアライズして返します。 </summary>
		///
		/// <param name="element"> 対象 Element </param>
		/// <param name="encode"> 文字コード </param>
		/// <param name="doIndent">インデントするか</param>
		/// <returns> result バイト配列 </returns>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static byte[] SerializeXml(XmlElement element, string encode, bool doIndent) {
			MemoryStream os = null;
			byte[] ret = null;
			try{
				os = new MemoryStream();

				SerializeXml(element, os, encode, doIndent);
				ret = os.ToArray();
			}finally{
				if(os != null) os.Close();
			}
			return ret;
		}

		/// <summary> 与えられた Element をシリアライズして返します。 </summary>
		///
		/// <param name="element">エレメント</param>
		/// <param name="encode">文字エンコード形式</param>
		/// <param name="doIndent">インデントするか</param>
		/// <returns>シリアライズしたXML</returns>
		/// <exception cref="System.IO.IOException">シリアライズに失敗した場合。</exception>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static String SerializeXmlToString(XmlElement element, String encode, bool doIndent) {
			byte[] data = SerializeXml(element, encode, doIndent);
			// Decodes with the same encoding used to write, so the string matches the serialized
			// bytes.
			return Encoding.GetEncoding(encode).GetString(data);
		}

		/// <summary>
		/// ＜INVOICE＞要素を作成します。
		/// </summary>
		/// <param name="document">偵察対象 Document</param>
		/// <param name="status">ステータス文字列</param>
		/// <param name="handler">ハンドラ文字列</param>
		/// <returns>作成した ＜INVOICE＞ 要素</returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static XmlElement CreateInvoice(XmlDocument document, String status, String handler) {

			DateTime time  = DateTime.Now;

			XmlElement invoice  = document.CreateElement("INVOICE");
			invoice.SetAttribute("STATUS", status);
			String datevalue = time.ToString("yyyy/MM/dd");
			invoice.SetAttribute("DATE", datevalue);
			String timevalue = time.ToString("HH:mm:ss:fff");
			invoice.SetAttribute("TIME", timevalue);
			invoice.SetAttribute("HANDLER", handler);

			return invoice;
		}

		/// <summary> 指定されたタグネームを持つ要素を、指定された要素から検索する </summary>
		///
		/// <param name="element">検索元の Element</param>
		/// <param name="tagName">探すタグネーム</param>
		/// <returns>見つかった 要素</returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static XmlElement SeekElementByTagName(XmlElement element, String tagName) {

			if(element == null || tagName == null) return null;

			XmlNodeList   nodeList = element.GetElementsByTagName(tagName);
			if(nodeList.Count == 0) return null;

			// GetElementsByTagName searches all descendants in document order, so the first match
			// at any depth is returned and the element itself is not included.
			return (XmlElement)nodeList.Item(0);
		}

		/// <summary> 指定されたタグネームを持つ要素を、指定されたドキュメントから検索する </summary>
		///
		/// <param name="document">検索元の Document</param>
		/// <param name="tagName">探すタグネーム</param>
		/// <returns>見つかった 要素</returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static XmlElement SeekElementByTagName(XmlDocument document, String tagName) {

			if(document == null || tagName == null) return null;

			XmlNodeList   nodeList = document.GetElementsByTagName(tagName);
			if(nodeList.Count == 0) return null;

			return (XmlElement)nodeList.Item(0);
		}

		/// <summary> 指定されたノードタイプを持つ子ノードを、指定されたノードから検索する </summary>
		///
		/// <param name="node"> 検索元 Node </param>
		/// <param name="nodeType"> 探すノードタイプ </param>
		/// <returns> 見つかった Node </returns>
		/// <seealso cref="System.Xml.XmlText"/>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static XmlNode SeekNodeByNodeType(XmlNode node, short nodeType) {

			// The node itself is returned when it matches; otherwise only element children are
			// searched, depth-first.
			if((short)node.NodeType == nodeType) return node;

			if(node.NodeType == XmlNodeType.Element && node.HasChildNodes) {
				XmlNodeList      list = node.ChildNodes;
				int count = list.Count;
				for(int i = 0; i < count; i++) {
					XmlNode   data = SeekNodeByNodeType(list.Item(i), nodeType);
					if(data != null) return data;
				}
			}

			return null;
		}

		/// <summary> 指定されたアトリビュートと値を持つ要素を、指定されたノードから検索する </summary>
		///
		/// <param name="node"> 検索元 Node </param>
		/// <param name="attrName"> 探すアトリビュート名 </param>
		/// <param name="value"> 探すアトリビュート値</param>
		/// <returns> 見つかった Element </returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static XmlElement SeekElementByAttribute(XmlNode node, String attrName, String value) {
			if(node == null || attrName == null || value == null) return null;

			// Looks only at direct child elements, not deeper ones, and returns the first whose
			// attribute equals the value.
			XmlNodeList      list = node.ChildNodes;
			int count = list.Count;
			for(int i = 0; i < count; i++) {
				XmlNode   node1 = list.Item(i);
				if(node1.NodeType == XmlNodeType.Element) {
					XmlElement   element   = (XmlElement)node1;
					if(element.HasAttribute(attrName)) {
						String   attrValue = element.GetAttribute(attrName);
						if(value.Equals(attrValue)) {
							return element;
						}
					}
				}
			}

			return null; // 見つからない
		}

		/// <summary> 指定された Node が持つテキストデータを返す </summary>
		///
		/// <param name="node"> 検索するノード </param>
		/// <returns> テキストデータ </returns>
		/// <seealso cref="System.Xml.XmlText"/>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static String GetTextData(XmlNode node) {

			if(node == null) return null;

			// Returns the first text node found depth-first, so mixed content may yield the text
			// of a nested child.
			XmlText   textNode = (XmlText)SeekNodeByNodeType(node, (short)XmlNodeType.Text);
			if(textNode == null) return null;

			return textNode.Data;
		}

		/// <summary>
		/// 指定された タグ名 を持つ 要素 が持つ テキストデータ を返す
		/// </summary>
		/// <param name="element">検索元要素</param>
		/// <param name="tagName">検索文字列</param>
		/// <returns>見つかった 要素 が持つ テキストデータ</returns>
		/// <seealso cref="System.Xml.XmlElement"/>
		/// <seealso cref="System.Xml.XmlText"/>
		///
		public static String GetTextByTagName(XmlElement element, String tagName) {
			XmlElement target   = XmlUtils.SeekElementByTagName(element, tagName);
			if(target == null) return null;

			XmlText   textNode = (XmlText)XmlUtils.SeekNodeByNodeType(target, (short)XmlNodeType.Text);
			if(textNode == null) return null;

			return textNode.Data;
		}

		/// <summary> XMLファイル出力用のストリームを返す </summary>
		///
		/// <param name="directory">ディレクトリ名</param>
		/// <param name="fileName">ファイル名</param>
		/// <returns> 作成したファイルの出力ストリーム </returns>
		///
		public static FileStream GetXmlPath(String directory, String fileName) {
			FileStream ret = null;
			ret = File.Create(Path.Combine(directory, fileName));
			return ret;
		}

		/// <summary> 指定された 偵察対象 XML ドキュメントから キー に入っている文字列を返す </summary>
		///
		/// <remarks>
		/// 探すキーと探されたキー同士が対応しているかチェックせずにの　
		/// テキスト情報を探し出す
		///</remarks>
		///	<param name="argDoc"> 偵察対象 Document </param>
		/// <param name="argKey"> 解析キー</param>
		/// <returns> 探し出したテキスト情報 </returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SearchVal(XmlDocument argDoc, String argKey) {
			// When the document or the key is null, the key itself is returned instead of null,
			// unlike the overloads with a parent key.
			if(argDoc == null || argKey == null) return argKey;
			// An empty parent key tells SearchNode to match on the element name only.
			return SearchNode(null, argDoc, "", argKey);
		}

		/// <summary> 指定された 偵察対象 XML ドキュメントから argParentKey と argKey
		/// に対応するテキストの値を返す
		/// </summary>
		///
		/// <remarks>
		///	<pre>
		/// 与えられた親キーと子キーの対応が正しいかチェックし、　
		/// テキスト情報を探し出す。　
		/// 例）　	&lt;USER&gt;
		/// 		 &gt;ID&lt;A12BC3003028&gt;/ID&lt;
		/// 			SearchVal(doc,"USER","ID") -&gt; "A12BC3003028"
		/// 		&gt;/USER&lt;　
		///	</pre>
		///	</remarks>
		///	<param name="argDoc"> 偵察対象 Document </param>
		/// <param name="argParentKey"> 親ノードの解析キー</param>
		/// <param name="argKey"> 子ノードの解析キー </param>
		/// <returns> 探し出したテキスト情報 </returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SearchVal(XmlDocument argDoc, String argParentKey, String argKey) {
			if(argDoc == null || argParentKey == null || argKey == null) return null;
			return SearchNode(null, argDoc, argParentKey, argKey);
		}

		/// <summary>
		/// 指定された　偵察対象　XML　ノードから　キー　に入っている文字列を返す。
		/// </summary>
		/// <remarks>
		/// 探すキーと探されたキー同士が対応しているかチェックせずに、テキスト情報を探し出す。
		/// </remarks>
		/// <param name="argNode"> 偵察対象　Element 　内から探す　Node </param>
		/// <param name="argKey"> 解析　キー </param>
		/// <returns> 探し出したテキスト情報 </returns>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static String SearchVal(XmlNode argNode, String argKey) {
			if(argNode == null || argKey == null) return argKey;
			return SearchNode(null, argNode, "", argKey);
		}

		/// <summary>
		/// 指定された　偵察対象　XML　ノードから　argParentKey　と　argKey　に対応するテキストの値を返す。
		/// </summary>
		/// <remarks>
		///		与えられた親キーと子キーの対応が正しいかチェックし、テキスト情報を探し出す。
		///		  例）	&lt;USER&gt;
		/// 			&lt;ID&gt;A12BC3003028&lt;/ID&gt;
		/// 			 SearchVal(node,"USER","ID") -> "A12BC3003028"
		/// 		  &lt;/USER&gt;　
		/// </remarks>
		/// <param name="argNode"> 偵察対象　Element 　内から探す　Node </param>
		/// <param name="argParentKey"> 親ノードの解析キー</param>
		/// <param name="argKey"> 子ノードの解析キー </param>
		/// <returns> 探し出したテキスト情報 </returns>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static String SearchVal(XmlNode argNode, String argParentKey, String argKey) {
			if(argNode == null || argParentKey == null || argKey == null) return null;
			return SearchNode(null, argNode, argParentKey, argKey);
		}

		/// <summary>
		/// 指定された　偵察対象　XMLドキュメント　から　「＜キー＞データ＜/キー＞」　に入っている文字列を返す
		/// </summary>
		/// <remarks>
		///	<pre>
		///	   この　メソッド で　使われる解析キー CHEZERI：調べろ RECONNAISSANCE：偵察
		///	   という名前は　調べる目的からつけられた　仮称です
		///	</pre>
		///	</remarks>
		///	<param name="argDoc">偵察対象　Document</param>
		///	<param name="argKey">解析キー(CHEZERI。RECONNAISSANCE)</param>
		///	<returns>探し出した文字列</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SearchValData(XmlDocument argDoc, String argKey) {
			if(argDoc == null || argKey == null) return null;
			// Looks for a DATA element whose direct parent is named by the key and returns its
			// text.
			return SearchNode(null, argDoc, argKey, "DATA");
		}

		/// <summary>
		/// 指定された　偵察対象　XMLノード　から　「＜キー＞データ＜/キー＞」　に入っている文字列を返す
		/// </summary>
		/// <remarks>
		///	<pre>
		///	   この　メソッド で　使われる解析キー CHEZERI：調べろ RECONNAISSANCE：偵察
		///	   という名前は　調べる目的からつけられた　仮称です
		///	</pre>
		///	</remarks>
		///	<param name="argNode"> 偵察対象　Element 　内から探す　Node </param>
		///	<param name="argKey">解析キー(CHEZERI。RECONNAISSANCE)</param>
		///	<returns>探し出した文字列</returns>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static String SearchValData(XmlNode argNode, String argKey) {
			if(argNode == null || argKey == null) return null;
			return SearchNode(null, argNode, argKey, "DATA");
		}

		/// <summary>
		/// 指定された　偵察対象　XMLドキュメント　から　「＜キー＞データ＜/キー＞」　に入っている文字列を返す
		/// </summary>
		/// <remarks>
		///	<pre>
		///	   この　メソッド で　使われる解析キー CHEZERI：調べろ RECONNAISSANCE：偵察
		///	   という名前は　調べる目的からつけられた　仮称です
		///	</pre>
		///	</remarks>
		///	<param name="argDoc">偵察対象　Document</param>
		///	<param name="argKey">解析キー(CHEZERI。RECONNAISSANCE)</param>
		///	<returns>探し出した文字列</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static String SearchValView(XmlDocument argDoc, String argKey) {
			if(argDoc == null || argKey == null) return null;
			return SearchNode(null, argDoc, argKey, "VIEW");
		}

		/// <summary>
		/// 指定された　偵察対象　XML　ノードから　「＜キー＞データ＜/キー＞」　に入っている文字列を返す
		/// </summary>
		/// <remarks>
		///	<pre>
		///	   この　メソッド で　使われる解析キー CHEZERI：調べろ RECONNAISSANCE：偵察
		///	   という名前は　調べる目的からつけられた　仮称です
		///	</pre>
		///	</remarks>
		/// <param name="argNode"> 偵察対象　Element 　内から探す　Node </param>
		/// <param name="argKey">解析キー(CHEZERI。RECONNAISSANCE)</param>
		///	<returns>探し出した文字列</returns>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		public static String SearchValView(XmlNode argNode, String argKey) {
			if(argNode == null || argKey == null) return null;
			return SearchNode(null, argNode, argKey, "VIEW");
		}

		/// <summary>
		/// XMLドキュメントから指定されたタグ名を持つ要素のテキストデータを置き換えます
		/// </summary>
		/// <param name="argDocument">対象　Document</param>
		/// <param name="argTargetTagName"> タグ名</param>
		/// <param name="argText">置き換えようとするテキストデータ</param>
		/// <returns>置き換えた個数</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static int Replace(XmlDocument argDocument, String argTargetTagName, String argText) {

			int count  = 0;

			// The list is live; each replacement swaps in a new element with the same name, so the
			// count and positions stay the same during the loop.
			XmlNodeList   target   = argDocument.GetElementsByTagName(argTargetTagName);
			int num = target.Count;
			for(int i=0; i<num; i++) {
				XmlElement replaceElement   = (XmlElement)target.Item(i);
				if(replaceElement != null) {
					Replace(argDocument, replaceElement, argText);
					count++;
				}
			}

			return count;
		}

		/// <summary>
		/// XMLドキュメントから指定された「親または先祖要素のタグ名」と「置き換え対象要素のタグ名」を持つ要素(複数)のテキストデータを置き換えます
		/// </summary>
		/// <param name="argDocument">対象　Document</param>
		/// <param name="argParentTagName"> 親または先祖要素のタグ名</param>
		/// <param name="argTargetTagName">置き換え対象要素のタグ名</param>
		/// <param name="argText">置き換えようとするテキストデータ</param>
		/// <returns>置き換えた個数</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		public static int Replace(XmlDocument argDocument, String argParentTagName, String argTargetTagName, String argText) {

			int count  = 0;

			XmlNodeList   targetList   = argDocument.GetElementsByTagName(argParentTagName);
			int num = targetList.Count;
			for(int i=0; i<num; i++) {
				// A target nested under several matching ancestors is found once for each of them,
				// so it can be replaced and counted more than once.
				XmlNodeList   target   = ((XmlElement)targetList.Item(i)).GetElementsByTagName(argTargetTagName);
				if(target != null && target.Count != 0) {

					int num1 = target.Count;
					for(int j=0; j<num1; j++) {
						XmlElement replaceElement   = (XmlElement)target.Item(j);
						if(replaceElement != null) {
							Replace(argDocument, replaceElement, argText);
							count++;
						}
					}
				}
			}

			return count;
		}

		/// <summary>
		/// XMLドキュメントから指定された要素のテキストデータを置き換えます
		/// </summary>
		/// <param name="argDocument">対象　Document</param>
		/// <param name="argTargetElement">置き換える要素</param>
		/// <param name="argText">置き換えようとするテキストデータ</param>
		/// <seealso cref="System.Xml.XmlDocument"/>
		/// <seealso cref="System.Xml.XmlElement"/>
		///
		public static void Replace(XmlDocument argDocument, XmlElement argTargetElement, String argText) {
			// The new element has only the tag name and the text; attributes and child elements of
			// the old element are dropped.
			String TagName   = argTargetElement.Name;

			XmlElement toElement   = argDocument.CreateElement(TagName);
			XmlText text       = argDocument.CreateTextNode(argText);
			toElement.AppendChild(text);
			// The target must have a parent; replacing the root of a document works because the
			// document is its parent.
			argTargetElement.ParentNode.ReplaceChild(toElement, argTargetElement);
		}

		/// <summary> 与えられた XML の XML ヘッダ部分を削除します。 </summary>
		///
		/// <remarks>
		///	<p>
		///	ノードがなく行内容のみの場合には 0 バイトの配列を返します。
		///	与えられた　argXml　に XML ヘッダがない場合は'
		/// 戻り値に与えられた　argXml　と同じ配列を返します。
		///	</p>
		///	</remarks>
		/// <param name="argXml"> XML ヘッダ部分を取り除きたい XML </param>
		/// <returns> XML ヘッダを取り除いた配列 </returns>
		///
		public static byte[] StripXmlHeader(byte[] argXml) {

			int length   = argXml.Length;

			// ノードタグを探しておく
			int index_node = -1;
			// Looks for the first '<' byte only, so any bytes before it, such as a BOM or
			// whitespace, are not examined.
			for(int i=0; i<length; i++) {
				if(argXml[i] == '<') {
					index_node = i;
					break;
				}
			}

			// '<' が見つからない場合
			if(index_node < 0 || index_node >= length-1) {
				return argXml;
			}

			// '<' の次の文字が '?' ではない / '?' 以外の場合
			if(argXml[index_node+1] != '?') {
				return argXml;
			}

			// XML ヘッダの終端までの index を求めておく
			int xmlHeaderEnd = -1;
			// The header is taken to end at the next '<', so everything from the start through the
			// declaration and the text after it is dropped. For example, 10 header bytes before
			// the root tag leave length-10 bytes.
			for(int i=index_node+1; i<length; i++) {
				if(argXml[i] == '<') {
					xmlHeaderEnd = i;
					break;
				}
			}

			if(xmlHeaderEnd < 0) {
				// ノードタグがない場合のみ。行内容等は 0 バイトで返す
				return new byte[0];
			}

			MemoryStream bos = new MemoryStream(8192);
			bos.Write(argXml, xmlHeaderEnd, length-xmlHeaderEnd);

			return bos.ToArray();
		}

		/// <summary>
		/// Documentを作成
		/// </summary>
		/// <param name="errorCode">ErrorCode</param>
		/// <param name="message">メッセージ</param>
		/// <returns>エラーメッセージの入ったDocument</returns>
		/// <seealso cref="System.Xml.XmlDocument"/>
		///
		internal static XmlDocument CreateErrorDocument(int errorCode, String message) {
			XmlDocument document = null;

			try{
				document = CreateDocument();
				XmlElement invoice = CreateInvoice(document, "FATAL", "");
				invoice.SetAttribute("MESSAGE", message);

				invoice.SetAttribute("CODE", errorCode.ToString());
				document.AppendChild(invoice);
			}catch (Exception){
				// Any failure while building the error document gives null, so callers must check
				// for it.
				return null;
			}
			return document;
		}

		/// <summary>
		/// 余計なTextNodeを削除
		/// </summary>
		/// <param name="argNode">XMLノード</param>
		/// <seealso cref="System.Xml.XmlNode"/>
		///
		internal static void RemoveNullTextNode(XmlNode argNode) {
			XmlNodeList childList   = argNode.ChildNodes;
			int size = childList.Count;

			// The count is taken once before the loop; removing a child shortens the live list.
			for(int i=0; i<size; i ++) {
				XmlNode node   = childList.Item(i);
				switch(node.NodeType) {
					case XmlNodeType.Element:
						RemoveNullTextNode(node);
						break;
					case XmlNodeType.Text:
						XmlText textNode   = (XmlText)node;
						if(textNode.Data == null) {
							argNode.RemoveChild(node);
						}
						break;
				}
			}
		}

		/// <summary>
		/// Warning ログ
		/// </summary>
		/// <param name="argClassName">クラス名</param>
		/// <param name="argMethodName">メソッド名</param>
		/// <param name="argMessage">ログメッセージ</param>
		///
		[System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
		internal static void WarningLog(String argClassName, String argMethodName, String argMessage) {
			logger.Warn("[" + argClassName + "/" + argMethodName + "] : " + argMessage);
		}

		//==============================================================
		//＜セクション：privateメソッド＞
		//==============================================================

		private static String SearchNode(XmlNode argParent, XmlNode argNode, String argParentKey, String argKey) {
			XmlNodeList      list = argNode.ChildNodes;
			int size = list.Count;
			String str;

			// Text is accepted only when it is the only child of its element; an element with no
			// children matches with an empty value.
			switch(argNode.NodeType) {
				case XmlNodeType.Text:
					str = argNode.Value;
					if(argParent == null || argParent.Name.Equals("")) {
						return "";
					}
					if(argParent.ChildNodes.Count > 1) {	// Textの属しているElementの子がTextだけならOK
						return "";
					}
					// With an empty parent key only the element name must match; otherwise the
					// element's parent must have the parent key name.
					if(argParentKey.Equals("")) {
						if(argParent.Name.Equals(argKey)) return str;
					}else{
						if(argParent.ParentNode != null && argParent.ParentNode.Name.Equals(argParentKey) && argParent.Name.Equals(argKey)) return str;
					}
					break;
				case XmlNodeType.Element:
					str = argNode.Name;
					if(argNode.ChildNodes.Count == 0) {
						if(argParentKey.Equals("")) {
							if(str.Equals(argKey)) return "";
						}else{
							if(argParent != null && argParent.Name.Equals(argParentKey) && str.Equals(argKey)) return "";
						}
					}
					break;
			}
			for(int i=0; i<size; i++) {
				XmlNode   node1   = list.Item(i);
				String   result   = SearchNode(argNode, node1, argParentKey, argKey);
				// An empty string means not found, so a match whose text is really empty cannot be
				// told apart and the search goes on; the empty string is also returned when
				// nothing matches.
				if(result != "") return result;
			}
			return "";
		}
	}
}

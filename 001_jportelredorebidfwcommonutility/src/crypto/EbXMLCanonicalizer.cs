/*
 * Turns an XML node tree or a plain string into escaped XML text, encoded as UTF-8 bytes in an
 * in-memory stream. Canonicalize calls StartDocument, then a walk through Recursive or the
 * character path, then EndDocument. The walk feeds StartElement, Characters and EndElement, which
 * collect escaped characters in buf and push them through Write, a hand-written UTF-8 encoder, to
 * outWriter. Attributes come out sorted by name. EndDocument closes the writer, so an instance
 * serves one canonicalization, and its bytes are read afterwards with GetResult. The SerializeXml
 * methods are a separate path that write to a caller's stream in a named encoding.
 */
using jp.or.telredor.ebidfw.common.utility.xml;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

/// <summary>ディジタル署名ユーティリティクラス。
/// 
/// Canonicalizerクラスより必要部分を移植。
/// <code>
/// Canonicalizer canonicalizer;
/// canonicalizer.init(org.apache.xml.security.c14n.Canonicalizer.ALGO_ID_C14N_OMIT_COMMENTS);
/// canonicalizer.canonicalize(data);
/// byte[] canonicalizedBytes = canonicalizer.getBytes();
/// </code></summary>
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>EbXMLCanonicalizerクラス。
	/// 
	/// XMLを正規化し、UTF-8のバイト配列として出力するクラス。
	/// <code>
	/// EbXMLCanonicalizer canonicalizer = new EbXMLCanonicalizer();
	/// XmlNode node;
	/// byte[] canonicalizedBytes = canonicalizer.Canonicalize(node);
	/// </code></summary>
	public class EbXMLCanonicalizer
	{

		/// <summary>
		/// Closing this writer in EndDocument also closes mStream, so any Write after that fails.
		/// </summary>
		private BinaryWriter outWriter;
		private MemoryStream mStream;
		/// <summary>
		/// Holds escaped characters not yet written. FlushChars empties it before each tag, so text
		/// keeps its place relative to the markup.
		/// </summary>
		private StringBuilder buf = new StringBuilder();

		public EbXMLCanonicalizer()
		{
			mStream = new MemoryStream();
			outWriter = new BinaryWriter(mStream);
		}

		/// <summary>解析結果の取得メソッド
		/// </summary>
		/// <returns>正規化結果のbyte配列</returns>
		public byte[] GetResult()
		{
			// MemoryStream.ToArray still returns the content after the stream is closed, so this
			// works after EndDocument.
			return mStream.ToArray();
		}

		/// <summary>解析実行メソッド
		/// </summary>
		/// <param name="argText">正規化を行う文字列</param>
		/// <returns>正規化結果のbyte配列</returns>
		public byte[] Canonicalize(String argText)
		{
			// The text is escaped like character data, so "a<b" becomes "a&lt;b" and is not parsed
			// as XML.
			StartDocument();
			char[] text = argText.ToCharArray();
			IgnorableWhitespace(text, 0, text.Length);
			EndDocument();

			return GetResult();
		}

		/// <summary>
		/// Passing an XmlDocument emits nothing, because Recursive handles no Document node type;
		/// pass its root element instead.
		/// </summary>
		public byte[] Canonicalize(XmlNode argNode)
		{
			StartDocument();
			Recursive(argNode);
			EndDocument();

			return GetResult();
		}

		public void Recursive(XmlNode argNode)
		{
			// Only elements, text and CDATA (escaped as text) are emitted; comments, processing
			// instructions and whitespace nodes are dropped without output.
			XmlNodeType type = argNode.NodeType;

			switch (type)
			{
				case XmlNodeType.Element:
					string name = argNode.Name;
					MyAttributeList atts = new MyAttributeList();

					// Namespace declarations such as xmlns are in Attributes too, so they are
					// sorted and written like any other attribute.
					XmlNamedNodeMap tAttr = argNode.Attributes;
					for (int i = 0; i < tAttr.Count; i++)
					{
						XmlNode node = tAttr.Item(i);
						// Concatenating NodeType with an empty string stores the text "Attribute"
						// as the type; only names and values reach the output.
						atts.Add(node.Name, node.NodeType + "", node.Value);
					}

					StartElement(name, atts);

					for (XmlNode ch = argNode.FirstChild; ch != null; ch = ch.NextSibling)
					{
						Recursive(ch);
					}

					EndElement(name);
					break;
				case XmlNodeType.Text:
				case XmlNodeType.CDATA:
					string value = argNode.Value;

					if (value != null)
					{
						char[] text = value.ToCharArray();
						IgnorableWhitespace(text, 0, text.Length);
					}

					break;
			}
			return;
		}


		public void SerializeXml(XmlNode argNode, MemoryStream argOut, String argEncode)
		{
			// The declaration carries the caller's encoding name and ends with a newline. An
			// unknown name makes Encoding.GetEncoding throw before anything is written.
			string outStr = "<?xml version=\"1.0\" encoding=\"" + argEncode + "\"?>\n";
			byte[] tOutByte = System.Text.Encoding.GetEncoding(argEncode).GetBytes(outStr);

			argOut.Write(tOutByte, 0, tOutByte.Length);

			// The cast throws InvalidCastException unless argNode is an element.
			XmlUtils.SerializeXml((XmlElement)argNode, argOut, argEncode, false);
		}


		/// <summary>
		/// Attribute values and text are written with the XML characters escaped.
		/// </summary>
		public void SerializeXmlRecursive(XmlNode argNode, MemoryStream argOut, String argEncode)
		{
			// Unlike StartElement, this writes attributes in document order and escapes with
			// SecurityElement.Escape, which also escapes apostrophes. CDATA nodes are skipped.
			XmlNodeType type = argNode.NodeType;

			switch (type)
			{
				case XmlNodeType.Element:
					string name = argNode.Name;

					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes("<"), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes("<").Length);
					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(name), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(name).Length);

					XmlAttributeCollection tAttr = argNode.Attributes;

					for (int i = 0; i < tAttr.Count; i++)
					{
						XmlNode node = tAttr.Item(i);
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(" "), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(" ").Length);
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(node.Name), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(node.Name).Length);
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes("=\""), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes("=\"").Length);
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(System.Security.SecurityElement.Escape(node.Value)), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(System.Security.SecurityElement.Escape(node.Value)).Length);
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes("\""), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes("\"").Length);
					}

					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(@">"), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(">").Length);

					for (XmlNode ch = argNode.FirstChild; ch != null; ch = ch.NextSibling)
					{
						SerializeXmlRecursive(ch, argOut, argEncode);
					}

					// An element with no children is written as a start and end tag pair, such as
					// <a></a>, never as <a/>.
					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes("</"), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes("</").Length);
					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(name), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(name).Length);
					argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(">"), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(">").Length);
					break;
				case XmlNodeType.Text:
					// SecurityElement.Escape returns null for a null input, and the check below
					// skips that case.
					string value = System.Security.SecurityElement.Escape(argNode.Value);

					if (value != null)
					{
						argOut.Write(System.Text.Encoding.GetEncoding(argEncode).GetBytes(value), 0, System.Text.Encoding.GetEncoding(argEncode).GetBytes(value).Length);
					}

					break;
			}
			return;
		}


		public byte[] SerializeXml(XmlNode argNode, String argEncode)
		{
			MemoryStream tOut = null;
			byte[] result = null;

			try
			{
				tOut = new MemoryStream();

				SerializeXml(argNode, tOut, argEncode);
				// ToArray runs before the finally block closes tOut. If serialization throws, the
				// stream is still closed and the exception propagates.
				result = tOut.ToArray();

			}
			finally
			{
				if (tOut != null)
				{
					tOut.Close();
				}
			}
			return result;
		}

		public void StartElement(String argName, MyAttributeList argAtts)
		{
			try
			{
				// Pending text must go out before the tag, or it would be written after the tag's
				// markup.
				FlushChars();
				Write("<");
				Write(argName);

				int length = argAtts.GetLength();

				if (length > 0)
				{
					// order holds attribute indexes and is insertion-sorted by name, so the
					// attribute list itself stays unchanged.
					int[] order = new int[length];

					for (int i = 0; i < length; i++)
					{
						order[i] = i;
					}

					for (int i = 1; i < length; i++)
					{
						int save = order[i];
						string sname = argAtts.GetName(save);

						int j;

						for (j = i - 1; j >= 0; j--)
						{
							// Ordinal comparison orders names by UTF-16 code units, whatever the
							// culture. Breaking on equal or greater keeps the sort stable.
							// Example: names b, a, c give order 1, 0, 2 and are written as a, b,
							// c.
							if (CultureInfo.CurrentCulture.CompareInfo.Compare(sname, argAtts.GetName(order[j]), CompareOptions.Ordinal) >= 0)
							{
								break;
							}
							order[j + 1] = order[j];
						}

						order[j + 1] = save;
					}


					for (int i = 0; i < length; i++)
					{
						Write(" ");
						int col = order[i];
						Write(argAtts.GetName(col));
						Write("=\"");

						string value = argAtts.GetValue(col);

						int valueLength = value.Length;

						// Attribute values go through the same escaping as text, so a quote
						// becomes &quot; and cannot end the value early.
						for (int j = 0; j < valueLength; j++)
						{
							AppendChar(value[j]);
						}

						// Flushing here writes the escaped value before the closing quote.
						FlushChars();
						Write("\"");
					}
				}

				Write(">");
			}
			catch (Exception sax)
			{
				// Any failure while writing reaches the caller as an IOException, with the
				// original exception as its inner exception.
				throw new IOException(sax.Message, sax);
			}
		}


		/// <summary>
		/// Whitespace is kept and escaped exactly like other character data.
		/// </summary>
		public void IgnorableWhitespace(char[] argChar, int argStart, int argLength)
		{
			Characters(argChar, argStart, argLength);
		}

		public void Characters(char[] argChar, int argStart, int argLength)
		{
			// Copies argLength characters, starting at argStart, into buf; nothing is written
			// until FlushChars runs.
			while (argLength-- > 0)
			{
				AppendChar(argChar[argStart++]);
			}
		}

		internal void AppendChar(char c)
		{
			// Besides the markup characters, tab, line feed and carriage return become numeric
			// references in both text and attribute values; a, line feed, b becomes a&#10;b.
			// Apostrophes pass through unchanged.
			switch (c)
			{
				case '&':
					buf.Append("&amp;");
					break;
				case '<':
					buf.Append("&lt;");
					break;
				case '>':
					buf.Append("&gt;");
					break;
				case '"':
					buf.Append("&quot;");
					break;
				case (char)0x09:
					buf.Append("&#9;");
					break;
				case (char)0x0A:
					buf.Append("&#10;");
					break;
				case (char)0x0D:
					buf.Append("&#13;");
					break;
				default:
					buf.Append(c);
					break;
			}
		}


		public void EndElement(String argName)
		{
			try
			{
				FlushChars();
				Write("</");
				Write(argName);
				Write(">");
			}
			catch (Exception sax)
			{
				throw new IOException(sax.Message, sax);
			}
		}


		/// <summary>
		/// Writes target and data unescaped, with one space between them.
		/// </summary>
		public void ProcessingInstruction(String target, String data)
		{
			try
			{
				FlushChars();
				Write("<?");
				Write(target);
				Write(" ");
				Write(data);
				Write("?>");
			}
			catch (Exception sax)
			{
				throw new IOException(sax.Message, sax);
			}
		}


		public void StartDocument()
		{
		}

		public void EndDocument()
		{
			// Remaining text is flushed before the writer closes; without this, every character
			// from Canonicalize(String) would stay in buf.
			FlushChars();
			outWriter.Close();
		}


		internal void FlushChars()
		{
			try
			{
				if (buf.Length > 0)
				{
					Write(buf.ToString());
					// Setting Length to zero reuses the buffer for the next run of text.
					buf.Length = 0;
				}
			}
			catch (Exception sax)
			{
				throw new IOException(sax.Message, sax);
			}
		}


		internal void Write(String s)
		{
			int len = s.Length;

			for (int i = 0; i < len; i++)
			{
				char c = s[i];

				// Encodes each UTF-16 unit to UTF-8 by hand, and ASCII takes one byte.
				if (c < 0x80)
				{
					outWriter.Write((byte)c);
				}
				else
				{
					// Masking with 0xF800 gives zero for U+0080 to U+07FF, which take two bytes.
					// It gives 0xD800 for the surrogate range U+D800 to U+DFFF, and anything else
					// takes three bytes. Example: é (U+00E9) becomes C3 A9.
					int cHigh = c & 0xF800;

					switch (cHigh)
					{
						case 0x0:
							{
								outWriter.Write((byte)(((c >> 6) & 0x1F) | 0xC0));
								outWriter.Write((byte)((c & 0x3F) | 0x80)
								);

							}
							break;
						case 0xD800:
							{
								// A high surrogate followed by a low one is combined into one code
								// point and written as four bytes. A lone surrogate, a leading low
								// surrogate, or a high surrogate at the end writes nothing.
								if ((i + 1) < len)
								{
									if ((c & 0xFC00) == 0xD800)
									{
										char d;
										if (((d = s[i + 1]) & 0xFC00) == 0xDC00)
										{
											i++;

											int codePoint =
												((c & 0x03FF) << 10)
												| (d & 0x03FF);

											// Example: U+D83D U+DE00 gives 0xF600 plus 0x10000,
											// which is U+1F600, written as F0 9F 98 80.
											codePoint += 0x10000;

											outWriter.Write((byte)(((codePoint >> 18) & 0x07) | 0xF0));
											outWriter.Write((byte)(((codePoint >> 12) & 0x3F) | 0x80));
											outWriter.Write((byte)(((codePoint >> 6) & 0x3F) | 0x80));
											outWriter.Write((byte)((codePoint & 0x3F) | 0x80)
											);

										}
									}
								}
							}
							break;
						default:
							{
								// Example: U+65E5 becomes E6 97 A5.
								outWriter.Write((byte)(((c >> 12) & 0x0F) | 0xE0));
								outWriter.Write((byte)(((c >> 6) & 0x3F) | 0x80));
								outWriter.Write((byte)((c & 0x3F) | 0x80)
								);
							}
							break;
					}
				}
			}
		}

		/// <summary>
		/// Keeps attribute names in insertion order in nameList, and looks up types and values by
		/// name. Add throws ArgumentException from Dictionary.Add when a name repeats.
		/// </summary>
		public class MyAttributeList
		{
			private List<string> nameList;
			private Dictionary<string, string> typeMap;
			private Dictionary<string, string> valueMap;

			public MyAttributeList()
			{
				this.nameList = new List<string>();
				this.typeMap = new Dictionary<string, string>();
				this.valueMap = new Dictionary<string, string>();
			}

			public void Add(string argName, string argType, string argValue)
			{
				this.nameList.Add(argName);
				this.typeMap.Add(argName, argType);
				this.valueMap.Add(argName, argValue);
			}

			public int GetLength()
			{
				return this.nameList.Count;
			}

			public string GetName(int p0)
			{
				return this.nameList[p0];
			}

			/// <summary>
			/// The index overloads turn the position into a name and then read the dictionary.
			/// </summary>
			public string GetType(int p0)
			{
				return this.GetType(this.GetName(p0));
			}

			public string GetValue(int p0)
			{
				return this.GetValue(this.GetName(p0));
			}

			/// <summary>
			/// The name overloads return null for an unknown name.
			/// </summary>
			public string GetType(string p0)
			{
				string result = null;
				this.typeMap.TryGetValue(p0, out result);
				return result;
			}

			public string GetValue(string p0)
			{
				string result = null;
				this.valueMap.TryGetValue(p0, out result);
				return result;
			}

		}
	}
}

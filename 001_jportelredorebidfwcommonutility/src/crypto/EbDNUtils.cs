/*
 * Turns a distinguished-name string into a canonical form, using one character scanner twice.
 * First the scanner splits the name into RDNs on commas or semicolons. Then, through the
 * EbDNUtilsExt subclass, which changes the delimiter to '=', it splits each RDN into attribute
 * name and value. Quotes group text and are removed, and a backslash makes the next character
 * literal. Each name and value is then trimmed, upper-cased and has its space runs reduced to one
 * space.
 */
using System;
using System.Collections.Generic;
using System.Text;
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	public class EbDNUtils
	{
		internal static EbDNUtils dnUtils;

		internal EbDNUtils ()
		{
		}

		/// <summary>
		/// Creates the shared instance on the first call and returns that same instance on every
		/// later call.
		/// </summary>
		public static EbDNUtils GetInstance ()
		{
			if (dnUtils == null) {
				dnUtils = new EbDNUtils();
			}
			return dnUtils;
		}

		/// <summary>
		/// For example, " cn = Foo  Bar , o=X" becomes "CN=FOO BAR,O=X". An RDN that does not split
		/// into exactly two parts on '=', such as one with no '=' or with two, throws
		/// ArgumentException.
		/// </summary>
		public string CanonicalDN (string argDn)
		{
			List<string> lstRDN = GetRDNs(argDn);

			EbDNUtilsExt dnUtilsExt = new EbDNUtilsExt();
			StringBuilder tStr = new StringBuilder ();
			for (int i = 0; i < lstRDN.Count; i++) {
				if (i != 0) {
					tStr.Append (",");
				}

				List<string> lstAVA = dnUtilsExt.GetRDN (lstRDN [i]);

				if (lstAVA.Count != 2) {
					throw new ArgumentException ("RDN is inaccurate");
				}

				string avaName = CanonicalSpace (lstAVA [0].Trim().ToUpper ());
				string avaValue = CanonicalSpace (lstAVA [1].Trim ().ToUpper ());
				tStr.Append (avaName).Append("=").Append(avaValue);
			}

			return tStr.ToString();
		}

		/// <summary>
		/// A space is written only when a non-space character follows it, so leading and trailing
		/// spaces are dropped and each inner run becomes one space: "A  B " gives "A B".
		/// </summary>
		internal string CanonicalSpace (string argStr)
		{
			bool tS = false;
			StringBuilder tBuf = new StringBuilder ();
			for (int i = 0; i < argStr.Length; i++) {
				char c;
				c = argStr [i];

				if (c != ' ') {
					if (tS) {
						tBuf.Append (' ');
					}

					tBuf.Append (c);
					tS = false;
				} else {
					tS = true;
				}
			}

			return tBuf.ToString ();
		}

		internal List<string> GetRDNs (string argDn)
		{
			char tC = '\0';
			List<string> lstRDN = new List<string> ();
			StringBuilder tStr = new StringBuilder ();

			// 0：表示対象
			// 1：「"」で囲まれる部分の書き込み
			int fase = 0;

			int startPos = 0;

			for (int i = 0; i < argDn.Length; i++) {
				char c = argDn [i];

				// tC holds a pending backslash, and the next character is kept literally. A
				// doubled backslash stays as two backslashes, while any other escaped character
				// loses its backslash, so a\,b stays one part, a,b.
				if (tC == '\\') {
					// 非表示の文字が来た場合
					if (c == '\\') {
						// 「\」の場合は「\」を建値に追加する
						tStr.Append ("\\");
					}
					// 書き込み
					tStr.Append (c);
					tC = '\0';
				} else {
					switch (fase) {
						// 目的の文字列
					case 0:
						if (IsDelimier (c)) {
							lstRDN.Add (tStr.ToString ());
							tStr = new StringBuilder ();
						} else if (c == '\"') {
							startPos = tStr.Length;
							fase = 1;
						} else if (c == '\\') {
							tC = c;
						} else {
							tStr.Append (c);
						}

						break;

						// 「"」を追加するまでの文字列
					case 1:

						if (c == '\\') {
							// 「\」が来た場合は「\」の対応を見るから
							// 退避してスルー
							tC = c;
						} else if (c == '"') {
							// 「○○」=の区間を終了する場合
							fase = 0;
						} else {
							// 書き込み
							tStr.Append (c);
						}
						break;

					}
				}
			}

			// An unclosed quote is put back at the position where it opened, so the text after it
			// keeps its leading quote.
			if (fase == 1) {
				tStr.Insert (startPos, '"');
			}

			lstRDN.Add (tStr.ToString ());

			return lstRDN;
		}

		internal List<string> GetRDN (string argRDN)
		{
			return GetRDNs(argRDN);
		}

		/// <summary>
		/// EbDNUtilsExt overrides this, so GetRDN called on that subclass splits on '=' instead of
		/// on commas and semicolons.
		/// </summary>
		internal virtual bool IsDelimier (char argChar)
		{
			return (argChar == ';' || argChar == ',');
		}
	}

	internal class EbDNUtilsExt : EbDNUtils
	{
		internal override bool IsDelimier (char argChar)
		{
			return (argChar == '=');
		}
	}
}

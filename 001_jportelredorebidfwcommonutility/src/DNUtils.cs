/*
 * Splits a DN into trimmed [type, value] pairs. EbDNUtils supplies the RDN strings and
 * EbDNUtilsExt breaks each one into its parts. The pairs keep the order of the RDNs given.
 */
using System.Collections.Generic;
using jp.or.telredor.ebidfw.common.utility.crypto;

namespace jp.or.telredor.ebidfw.common.utility
{
	/// <summary>
	/// 識別名（DN）の操作を提供します。
	/// </summary>
	public class DNUtils
	{
		/// <summary>
		/// DNを相対識別名ごとの [属性型, 値] のリストに分割します（DNの記述順、前後の空白は除去）。
		/// </summary>
		/// <param name="argDN">DN文字列</param>
		/// <returns>[属性型, 値] のリスト</returns>
		public static List<List<string>> SplitDN(string argDN)
		{
			List<List<string>> result = new List<List<string>>();
			EbDNUtilsExt rdnUtils = new EbDNUtilsExt();
			foreach (string rdn in EbDNUtils.GetInstance().GetRDNs(argDN))
			{
				List<string> ava = rdnUtils.GetRDN(rdn);
				// An RDN that parses into fewer than two parts is dropped rather than raising an
				// error, so the result can be shorter than the RDN count. Parts after the second
				// are ignored.
				if (ava.Count < 2)
				{
					continue;
				}
				result.Add(new List<string> { ava[0].Trim(), ava[1].Trim() });
			}
			return result;
		}
	}
}

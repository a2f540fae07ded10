using System;
using System.Collections.Generic;

namespace jp.@or.telredor.ebidfw.common.utility.crypto
{
	/// <summary>
	/// 
	/// @since 1.3
	/// 
	/// @version 1.3.0<br>
	///     $Date: 2017/09/20 10:35:02 $<br>
	///     $Revision: 1.32 $
	/// </summary>
	[Serializable]
	public class EbAlgorithmDefine
	{

		internal string algorithm;
		internal string digestAlgorithm;
		internal string xmlString;
		internal string oid;
		internal int keyLength;
		internal int ivSize;
		/// <summary>
		/// Missing keys leave string fields null and numbers 0. A null map throws
		/// NullReferenceException on the first lookup.
		/// </summary>
		public EbAlgorithmDefine(Dictionary<string, string> argMap)
		{
			if (argMap.ContainsKey("algorithm"))
			{
				algorithm = argMap["algorithm"];
			}
			if (argMap.ContainsKey("digestAlgorithm"))
			{
				digestAlgorithm = argMap["digestAlgorithm"];
			}
			if (argMap.ContainsKey("xmlString"))
			{
				xmlString = argMap["xmlString"];
			}
			if (argMap.ContainsKey("oid"))
			{
				oid = argMap["oid"];
			}
			// The null check only spares Int32.Parse a null; an empty or non-numeric value still
			// throws FormatException, and an out-of-range one throws OverflowException.
			if (argMap.ContainsKey("keyLength") && (argMap["keyLength"] != null))
			{
				keyLength = Int32.Parse(argMap["keyLength"]);
			}
			if (argMap.ContainsKey("ivSize") && (argMap["ivSize"] != null))
			{
				ivSize = Int32.Parse(argMap["ivSize"]);
			}
		}
		/// <summary>
		/// アルゴリズム索引値を取得する。-[1.3-]
		/// 
		/// @return アルゴリズム索引値
		/// </summary>
		public string GetAlgorithm()
		{
			return algorithm;
		}
		/// <summary>
		/// ダイジェスト出力値を取得する。-[1.3-]
		/// 
		/// @return ダイジェスト出力値
		/// </summary>
		public string GetDigestAlgorithm()
		{
			return digestAlgorithm;
		}
		/// <summary>
		/// W3C　XML　Encryptionで利用されるアリゴリズム数値を取得する。-[1.3-]
		/// 
		/// @return contents CTLファイル記述文字列
		/// </summary>
		public string GetXmlString()
		{
			return xmlString;
		}
		/// <summary>
		/// OID値を取得する。-[1.3-]
		/// 
		/// @return OID値
		/// </summary>
		public string GetOid()
		{
			return oid;
		}
		/// <summary>
		/// キー長を取得する。-[1.3-]
		/// 
		/// @return キー長
		/// </summary>
		public int GetKeyLength()
		{
			// For PRNG entries, GetSymmetricKey also uses this as the number of seed bytes.
			return keyLength;
		}
		/// <summary>
		/// IVサイズを取得する。-[1.6-]
		/// 
		/// @return IVサイズ
		/// </summary>
		public int GetIvSize()
		{
			return ivSize;
		}
	}
}

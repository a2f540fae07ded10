/*
 * Converts byte arrays to lowercase hex, and to and from standard Base64. Base64 work uses
 * System.Convert, and a format error while decoding is turned into the library's EncoderException.
 */
using System;
using System.Text;
using jp.or.telredor.ebidfw.common.exception;

namespace jp.or.telredor.ebidfw.common.utility
{
	/// <summary>
	/// 16進数及びBASE64のエンコード/デコードを提供します。
	/// </summary>
	public class Encoder
	{
		/// <summary>
		/// byte配列を区切り文字なしの16進数文字列（小文字）にエンコードします。
		/// </summary>
		/// <param name="argBytes">エンコードするbyte配列</param>
		/// <returns>16進数文字列</returns>
		public static string HexEncode(byte[] argBytes)
		{
			StringBuilder buf = new StringBuilder(argBytes.Length * 2);
			foreach (byte b in argBytes)
			{
				// "x2" always writes two lowercase digits per byte, so {0x0A, 0xFF} becomes
				// "0aff". The output is twice the input length, which matches the capacity
				// reserved above.
				buf.Append(b.ToString("x2"));
			}
			return buf.ToString();
		}

		/// <summary>
		/// byte配列を改行なしのBASE64文字列にエンコードします。
		/// </summary>
		/// <param name="argBytes">エンコードするbyte配列</param>
		/// <returns>BASE64文字列</returns>
		public static string Base64EncodeAsString(byte[] argBytes)
		{
			return Convert.ToBase64String(argBytes);
		}

		/// <summary>
		/// BASE64文字列をデコードします。
		/// </summary>
		/// <param name="argString">BASE64文字列</param>
		/// <returns>デコードしたbyte配列</returns>
		/// <exception cref="EncoderException">BASE64として不正な場合</exception>
		public static byte[] Base64Decode(string argString)
		{
			try
			{
				return Convert.FromBase64String(argString);
			}
			catch (FormatException e)
			{
				// Only FormatException is translated, and it is kept as the inner exception. For
				// valid input, "AQI=" decodes to {1, 2}.
				throw new EncoderException(e.Message, e);
			}
		}
	}
}

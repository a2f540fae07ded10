/*
 * Builds DER bytes. ToObjectIdentifier turns a dotted OID string into OID content bytes with no
 * tag or length. Encode puts a tag byte and a length in front of one or more content arrays, so it
 * can wrap that OID content. Lengths are converted to bytes with the Bouncy Castle BigInteger.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Math;
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	public class EbDEREncoder
	{
		/// <summary>
		/// Arcs are parsed with Int32.Parse, so a non-numeric part throws FormatException. The
		/// first arc must be 0-2 and the second 0-39. Both go into one byte as first*40+second, so
		/// 1.2 gives 0x2A.
		/// </summary>
		public static Byte[] ToObjectIdentifier(String argOid)
		{
			List<int> oidDigits = new List<int> ();

			// tokenizer 部分
			String[] tmpDigits = argOid.Split(new char[]{'.'});
			for (int i = 0; i < tmpDigits.Length; i++)
			{
				oidDigits.Add(Int32.Parse(tmpDigits[i]));
			}

			MemoryStream dos = new MemoryStream();

			int digit = oidDigits[0];
			for (int ix = 0; ix < oidDigits.Count; ix++)
			{
				int digit2 = oidDigits[ix];

				if (ix == 0)
				{
					if (digit2 < 0 || digit2 > 2)
					{
						throw new Exception("oid is 0-2");
					}
				}
				else if (ix == 1)
				{
					if (digit2 < 0 || digit2 > 39)
					{
						throw new Exception("oid is 0-39");
					}

					Byte[] buff = { (Byte)(digit * 40 + digit2) };
					dos.Write(buff, 0, buff.Length);
				}
				else if (digit2 < 128)
				{
					Byte[] buff = { (Byte)digit2 };
					dos.Write(buff, 0, buff.Length);
				}
				else
				{
					// Arcs of 128 or more are split into base-128 digits, most significant first,
					// and every digit except the last gets the high bit. For example, 840 gives 6
					// and 72, written as 86 48.
					List<byte[]> tmpOut = new List<byte[]> ();
					int shifted;

					while (true)
					{
						shifted = digit2 / 128;
						int mod = digit2 % 128;
						tmpOut.Insert(0, new byte[]{(Byte)mod});

						if (shifted < 128)
						{
							break;
						}
						digit2 = shifted;
					}

					tmpOut.Insert(0, new byte[]{(Byte)shifted});

					for (int i = 0; i < tmpOut.Count; i++)
					{
						byte[] tmpArray = tmpOut[i];

						if (i == tmpOut.Count - 1)
						{
							dos.WriteByte(tmpArray[0]);
						}
						else
						{
							dos.WriteByte((Byte)(tmpArray[0] | 0x80));
						}
					}
				}
			}

			return dos.ToArray();
		}

		public static Byte[] Encode(int argTag, Byte[] argBytes)
		{
			List<Byte[]> argList = new List<Byte[]> ();
			argList.Add(argBytes);

			return (Encode(argTag, argList));
		}

		/// <summary>
		/// The content arrays are concatenated in order under a single tag, and only the low eight
		/// bits of argTag are written. Sizes below 128 use one length byte. Larger sizes write one
		/// of 0x81-0x84, followed by the size in big-endian bytes.
		/// </summary>
		public static Byte[] Encode(int argTag, List<Byte[]> argList)
		{
			MemoryStream bos = new MemoryStream ();

			int size = 0;
			for (int i = 0; i < argList.Count; i++)
			{
				Byte[] bytes = argList[i];
				size += bytes.Length;
			}

			byte[] tmp = new byte[1];

			tmp[0] = (Byte)argTag;
			bos.Write(tmp, 0, tmp.Length);

			int newLength = size;

			// For a size of 200, the prefix is 0x81 and BigInteger gives 00 C8, which is stripped
			// to C8. For 300, the prefix is 0x82 and the length bytes are 01 2C.
			if (size >= 128)
			{
				if (size <= 255)
				{
					newLength = 129;
				}
				else if (size <= 65535)
				{
					newLength = 130;
				}
				else if (size <= 16777215)
				{
					newLength = 131;
				}
				else
				{
					newLength = 132;
				}

				// 長形式の場合は、長さのバイト数を書き込む
				Byte[] lenBytes = new byte[]{(Byte)newLength};
				bos.Write(lenBytes, 0, lenBytes.Length);
			}

			// 元のlenghを
			Byte[] tmpLengthBytes = new BigInteger(Convert.ToString(size)).ToByteArray();
			// ビット配列がマイナス指定になるときは、先頭に0xxxが乗ってくるから取り除く
			if (tmpLengthBytes[0] == 0x00 && tmpLengthBytes.Length > 1)
			{
				Byte[] tmpLengthBytes2 = new Byte[tmpLengthBytes.Length - 1];

				for (int i = 0; i < tmpLengthBytes.Length - 1; i++)
				{
					tmpLengthBytes2[i] = tmpLengthBytes[i + 1];
				}
				bos.Write(tmpLengthBytes2, 0, tmpLengthBytes2.Length);
			}
			else
			{
				bos.Write(tmpLengthBytes, 0, tmpLengthBytes.Length);
			}

			// 各記載内容の追記
			for (int i = 0; i < argList.Count; i++)
			{
				Byte[] bytes = argList[i];
				bos.Write(bytes, 0, bytes.Length);
			}

			return bos.ToArray();
		}

	}
}

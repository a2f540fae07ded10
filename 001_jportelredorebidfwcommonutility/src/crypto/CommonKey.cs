/*
 * Holds raw symmetric key bytes with an optional algorithm name, and always reports its format as
 * "raw".
 */
namespace jp.@or.telredor.ebidfw.common.utility.crypto
{
	public class CommonKey
	{
		internal byte[] encoded;
		internal string algorithm;
		internal string format;
		public CommonKey(byte[] encoded, string algorithm)
		{
			this.encoded = encoded;
			this.algorithm = algorithm;
			this.format = "raw";
		}
		public string GetAlgorithm()
		{
			// With no algorithm given, a 24-byte key reports DES-EDE3 and any other length reports
			// AES. If both the algorithm and the bytes are null, it returns null.
			if (algorithm == null && encoded != null)
			{
				if (encoded.Length == 24)
				{
					return "DES-EDE3";
				}
				return "AES";
			}
			return algorithm;
		}
		public string GetFormat()
		{
			return format;
		}
		public byte[] GetEncoded()
		{
			return encoded;
		}
	}
}

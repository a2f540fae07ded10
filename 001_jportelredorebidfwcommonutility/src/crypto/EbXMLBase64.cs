/*
 * Thin Base64 wrapper over Encoder. Encode passes straight through, while Decode catches
 * EncoderException and rethrows the exception that EbEncryptionMessage builds from the input text.
 */
using jp.or.telredor.ebidfw.common.exception;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// BASE64のエンコード/デコードを提供する .
    /// </summary>
    public class EbXMLBase64
    {
        /// <summary>
        /// 指定したbyte配列をBASE64形式の文字列にエンコードする .
        /// </summary>
        /// <param name="argBytes">変換したい文字列</param>
        /// <returns>BASE64形式の文字列</returns>
        /// <exception cref="EbException">EncoderException エンコードでの失敗時</exception>
        public static string Encode(byte[] argBytes)
        {
            // Any exception from encoding reaches the caller unchanged, because only Decode
            // translates errors.
            return Encoder.Base64EncodeAsString(argBytes);
        }

        /// <summary>
        /// 指定したBASE64形式の文字列をデコードしてbyte配列で返す .
        /// </summary>
        /// <param name="argBytes">変換したいBASE64形式の文字列</param>
        /// <returns>byte配列</returns>
        /// <exception cref="EbException">EncoderException デコードでの失敗時</exception>
        public static byte[] Decode(string argBytes)
        {
            byte[] bytes = null;

            try
            {
                bytes = Encoder.Base64Decode(argBytes);
            }
            catch (EncoderException e)
            {
                // The failing input, the source name and the original exception are all handed to
                // CreateException, and its result is thrown.
                throw EbEncryptionMessage.CreateException(argBytes, "EbXMLBase64", e);
            }

            return bytes;
        }
    }
}

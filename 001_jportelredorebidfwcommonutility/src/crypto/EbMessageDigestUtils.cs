/*
 * Computes and checks message digests with BouncyCastle. Verification takes the algorithm from an
 * XML description and compares the recomputed digest with the expected bytes. Creation picks the
 * first usable algorithm from the EbAlgorithmUtils digest list and returns it, with the digest, in
 * an EbMessageDigest. The file overloads read the whole file into memory and delegate to the
 * stream overloads, which all end in the three-argument CreateHash that reads in 1024-byte chunks
 * and can copy them out.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Utilities.Encoders;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbMessageDigestUtils
    {
        /// <summary>
        /// メッセージダイジェストの検証
        /// </summary>
        /// <param name="argInputStream">検証対象の入力データのバイト配列のストリーム</param>
        /// <param name="argHash">検証対象のメッセージダイジェスト</param>
        /// <param name="argXmlString">メッセージダイジェストのアルゴリズム情報</param>
        /// <returns>検証結果 true:検証OK false:検証NG</returns>
        public static bool Verify(MemoryStream argInputStream, byte[] argHash, string argXmlString)
        {
            bool result = false;

            EbAlgorithmUtils eb = new EbAlgorithmUtils();
            EbAlgorithmDefine define = eb.GetAlgorithmByXmlString(argXmlString);
            // Validation runs before the null checks below, so a rejected algorithm throws even
            // when the stream or hash is null.
            eb.ValidateVerifyDigest(define.GetAlgorithm());

            Org.BouncyCastle.Crypto.IDigest messageDigest = null;

            try
            {
                string digestAlgorithm = define.GetAlgorithm();
                // "SHA" is renamed "SHA1" before the BouncyCastle lookup; other names are passed
                // on as defined.
                if(digestAlgorithm == "SHA")
                {
                    digestAlgorithm = "SHA1";
                }
                messageDigest = DigestUtilities.GetDigest(digestAlgorithm);
            }
            catch (Exception e)
            {
                // An unknown name is reported as NoSuchAlgorithmException carrying only the
                // lookup's message.
                throw new NoSuchAlgorithmException(e.Message);
            }

            // A null stream or hash returns false rather than throwing. The stream is read from
            // its current position, so callers rewind it first.
            if (argInputStream != null && argHash != null)
            {
                byte[] hash = CreateHash(argInputStream, null, messageDigest);

                // SequenceEqual requires equal length and equal bytes in the same order.
                if (hash != null && hash.SequenceEqual(argHash))
                {
                    result = true;
                }
                else
                {
                    result = false;
                }
            }
            return result;
        }

        public static bool Verify(string argFileName, byte[] argHash, string argXmlString)
        {
            bool result = false;

            MemoryStream memoryStream = new MemoryStream();
            try
            {
                // A null file name or hash returns false without opening a file.
                if (argFileName != null && argHash != null)
                {
                    using (FileStream fileStream = new FileStream(argFileName, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(memoryStream);
                    }
                    // Rewinds so the digest covers the copy from its first byte.
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    result = Verify(memoryStream, argHash, argXmlString);
                }
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
            return result;
        }

        public static EbMessageDigest CreateHash(MemoryStream argInputStream)
        {
            return CreateHash(argInputStream, null);
        }

        public static EbMessageDigest CreateHash(string argFileName)
        {
            return CreateHash(argFileName, null);
        }

        public static EbMessageDigest CreateHash(string argFileName, MemoryStream argOutputStream)
        {
            EbMessageDigest result = null;

            MemoryStream memoryStream = new MemoryStream();
            try
            {
                // A null file name returns null without opening anything.
                if (argFileName != null)
                {
                    using (FileStream fileStream = new FileStream(argFileName, FileMode.Open, FileAccess.Read))
                    {
                        fileStream.CopyTo(memoryStream);
                    }
                    memoryStream.Seek(0, SeekOrigin.Begin);

                    result = CreateHash(memoryStream, argOutputStream);
                }
            }
            finally
            {
                if (memoryStream != null)
                {
                    memoryStream.Close();
                }
            }
            return result;
        }

        public static EbMessageDigest CreateHash(MemoryStream argInputStream, MemoryStream argOutputStream)
        {
            EbMessageDigest result = null;

            if (argInputStream != null)
            {
                List<EbAlgorithmDefine> defineList;

                EbAlgorithmUtils eb = new EbAlgorithmUtils();
                defineList = eb.GetDigestAlgorithmList();

                Org.BouncyCastle.Crypto.IDigest messageDigest = null;
                Org.BouncyCastle.Security.SecurityUtilityException e = null;
                string digestAlgorithm = null;

                result = new EbMessageDigest();

                // Entries are tried in list order, and the first one BouncyCastle recognises is
                // recorded in result; for example, a leading "SHA" entry is used as "SHA1".
                foreach (EbAlgorithmDefine define in defineList)
                {
                    try
                    {
                        result.SetAlgorithmDefine(define);
                        digestAlgorithm = define.GetAlgorithm();
                        if(digestAlgorithm == "SHA")
                        {
                            digestAlgorithm = "SHA1";
                        }
                        messageDigest = DigestUtilities.GetDigest(digestAlgorithm);
                        break;
                    }
                    catch (Org.BouncyCastle.Security.SecurityUtilityException ex)
                    {
                        // Keeps the latest lookup failure and clears the define, so result never
                        // names an algorithm whose lookup failed.
                        e = ex;
                        result.SetAlgorithmDefine(null);
                        digestAlgorithm = null;
                    }
                }
                // When every entry failed, the last lookup error is rethrown.
                if (digestAlgorithm == null)
                {
                    throw e;
                }

                byte[] tmp = CreateHash(argInputStream, argOutputStream, messageDigest);
                result.SetDigest(tmp);
            }
            return result;
        }

        /// <summary>
        /// メッセージダイジェストの作成
        /// </summary>
        /// <param name="argInputStream">入力データのストリーム</param>
        /// <param name="argOutputStream">入力データの出力先ストリーム（null可）</param>
        /// <param name="argMessageDigest">メッセージダイジェストのアルゴリズム</param>
        /// <returns>作成したメッセージダイジェスト</returns>
        public static byte[] CreateHash(MemoryStream argInputStream, MemoryStream argOutputStream, Org.BouncyCastle.Crypto.IDigest argMessageDigest)
        {
            byte[] result = null;
            try
            {
                // A null input returns null without touching the digest.
                if (argInputStream != null)
                {
                    // DigestStream feeds each byte it reads into the digest; no write digest is
                    // given.
                    DigestStream dis = new DigestStream(argInputStream, argMessageDigest, null);

                    // 入出力
                    byte[] i = new byte[1024];
                    while (true)
                    {
                        // Reading stops when Read returns 0. Each chunk read is also written to
                        // argOutputStream, which is left positioned at its end.
                        int length = dis.Read(i, 0, i.Length);
                        if (length == 0)
                        {
                            break;
                        }
                        if (argOutputStream != null)
                        {
                            argOutputStream.Write(i, 0, length);
                        }
                    }

                    // ダイジェスト
                    Org.BouncyCastle.Crypto.IDigest msgDigest = dis.ReadDigest();
                    result = new byte[msgDigest.GetDigestSize()];
                    // DoFinal writes the digest into result and resets the digest object, so the
                    // same IDigest can be reused afterwards.
                    msgDigest.DoFinal(result, 0);
                }
            }
            catch (Exception e)
            {
                // A failure while reading or finalising becomes an IOException that keeps only the
                // message.
                throw new IOException(e.Message);
            }
            return result;
        }
    }
}

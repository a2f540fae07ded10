/*
 * Reads the subject and authority key identifier extensions from a .NET X509ExtensionCollection by
 * parsing their raw DER with BouncyCastle. It uses them to decide whether a certificate is
 * self-signed and to build a multi-line log text for it. The lookups return null rather than
 * throwing when an extension is missing or fails to parse, and the byte-returning wrappers pass
 * that null on. FormatCertificateForLog relies on IsSelfSigned and FormatKeyIdentifier to decide
 * which lines to write and how to print identifiers.
 */
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;

using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Text;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// X.509 のユーティリティ集
    /// </summary>
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509Certificate" />
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509CRL" />
    public class EbX509Utils
    {
        /// <summary>
        /// X509拡張識別子格納用配列から、SKOD情報を取得する
        /// </summary>
        /// <param name="argX509Object">X509拡張識別子格納用配列</param>
        /// <returns>SKODオブジェクト</returns>
        public static byte[] GetKeyIdentifierOfAuthority(X509ExtensionCollection argX509Object)
        {
            // Null here means the extension is absent or its value did not parse.
            AuthorityKeyIdentifier skod = GetAuthorityKeyIdentifier(argX509Object);
            if (skod == null)
            {
                return null;
            }

            return skod.GetKeyIdentifier();
        }

        /// <summary>
        /// X509拡張識別子格納用配列から、SKOD情報を取得する
        /// </summary>
        /// <param name="argX509Object">X509拡張識別子格納用配列</param>
        /// <returns>SKODオブジェクト</returns>
        public static AuthorityKeyIdentifier GetAuthorityKeyIdentifier(X509ExtensionCollection argX509Object)
        {
            byte[] extensionValue = null;
            for (int i = 0; i < argX509Object.Count; i++)
            {
                if (argX509Object[i].Oid.Value.Equals(X509Extensions.AuthorityKeyIdentifier.ToString()))
                {
                    // RawData holds the DER of the extension value itself, so it parses straight
                    // into the structure with no OCTET STRING to unwrap.
                    extensionValue = argX509Object[i].RawData;
                    break;
                }
            }

            if (extensionValue == null)
            {
                return null;
            }

            AuthorityKeyIdentifier skod = null;

            // Malformed DER or a structure of the wrong shape throws, and the catch turns it into
            // the same null as a missing extension, so callers cannot tell the two apart.
            try
            {
                skod = AuthorityKeyIdentifier.GetInstance(
                    Asn1Object.FromByteArray(extensionValue));
            }
            catch (Exception)
            {
                return null;
            }

            return skod;
        }

        /// <summary>
        /// X509拡張識別子格納用配列から、SKID情報を取得する
        /// </summary>
        /// <param name="argX509Object">X509拡張識別子格納用配列</param>
        /// <returns>SKIDオブジェクト</returns>
        public static byte[] GetKeyIdentifierOfSubject(X509ExtensionCollection argX509Object)
        {
            // Null means the subject key identifier is absent or unparsable.
            SubjectKeyIdentifier skid = GetSubjectKeyIdentifier(argX509Object);
            if (skid == null)
            {
                return null;
            }

            return skid.GetKeyIdentifier();
        }

        /// <summary>
        /// X509拡張識別子格納用配列から、SKID情報を取得する
        /// </summary>
        /// <param name="argX509Object">X509拡張識別子格納用配列</param>
        /// <returns>SKIDオブジェクト</returns>
        public static SubjectKeyIdentifier GetSubjectKeyIdentifier(X509ExtensionCollection argX509Object)
        {
            byte[] extensionValue = null;
            // Same first-match scan as the authority lookup, here for OID 2.5.29.14.
            for (int i = 0; i < argX509Object.Count; i++)
            {
                if (argX509Object[i].Oid.Value.Equals(X509Extensions.SubjectKeyIdentifier.ToString()))
                {
                    extensionValue = argX509Object[i].RawData;
                    break;
                }
            }

            if (extensionValue == null)
            {
                return null;
            }

            SubjectKeyIdentifier skid = null;

            // Parse failures become null, exactly as in GetAuthorityKeyIdentifier.
            try
            {
                skid = SubjectKeyIdentifier.GetInstance(
                    Asn1Object.FromByteArray(extensionValue));
            }
            catch (Exception)
            {
                return null;
            }

            return skid;
        }

        /// <summary>
        /// 自己署名証明書であるかどうかを判定する
        /// </summary>
        /// <param name="argCertificate">X.509 証明書</param>
        public static bool IsSelfSigned(X509Certificate2 argCertificate)
        {
            // The names are compared as the exact strings .NET formats for them.
            if (!argCertificate.SubjectName.Name.Equals(argCertificate.IssuerName.Name))
            {
                return false;
            }

            // A certificate without a usable subject key identifier is never treated as
            // self-signed, even when its subject and issuer names match.
            byte[] skid = GetKeyIdentifierOfSubject(argCertificate.Extensions);
            if (skid == null)
            {
                return false;
            }

            // With the names equal and a subject key identifier present, a missing authority key
            // identifier counts as self-signed.
            byte[] akid = GetKeyIdentifierOfAuthority(argCertificate.Extensions);
            if (akid == null)
            {
                return true;
            }

            // Otherwise both identifiers must match byte for byte: SKID 01:02 with AKID 01:03
            // gives false.
            if (skid.SequenceEqual(akid))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// ログ出力用に証明書のフォーマット整形を行う
        /// </summary>
        /// <param name="argCertificate">X.509 証明書</param>
        /// <returns>ログ出力用に整形された X.509 証明書</returns>
        public static StringBuilder FormatCertificateForLog(X509Certificate2 argCertificate)
        {
            StringBuilder stringBuilder = new StringBuilder();

            Org.BouncyCastle.X509.X509Certificate nativeCert =
                Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCertificate);

            // The Issuer line is written only when BouncyCastle's issuer and subject names differ,
            // so a certificate naming itself as its issuer shows only the Subject line.
            if (!Org.BouncyCastle.X509.PrincipalUtilities.GetIssuerX509Principal(nativeCert).Equals(
                Org.BouncyCastle.X509.PrincipalUtilities.GetSubjectX509Principal(nativeCert)))
            {
                stringBuilder.Append("Issuer = " + Org.BouncyCastle.X509.PrincipalUtilities.GetIssuerX509Principal(nativeCert).ToString(true, X509Name.RFC2253Symbols));
                stringBuilder.Append('\n');
            }

            stringBuilder.Append("Subject = " + Org.BouncyCastle.X509.PrincipalUtilities.GetSubjectX509Principal(nativeCert).ToString(true, X509Name.RFC2253Symbols));
            stringBuilder.Append('\n');

            // The authority line is skipped for self-signed certificates. For others it prints
            // "null" when the extension is missing.
            if (!IsSelfSigned(argCertificate))
            {
                stringBuilder.Append("AuthorityKeyIdentifier = " + FormatKeyIdentifier(GetKeyIdentifierOfAuthority(argCertificate.Extensions)));
                stringBuilder.Append('\n');
            }

            // The last line has no trailing newline, so a caller can append to it directly.
            stringBuilder.Append("SubjectKeyIdentifier = " + FormatKeyIdentifier(GetKeyIdentifierOfSubject(argCertificate.Extensions)));

            return stringBuilder;
        }

        /// <summary>
        ///  CA の公開鍵パラメータを整形する
        /// </summary>
        /// <param name="argKeyIdentifier">CA の公開鍵パラメータ</param>
        /// <returns>ログ出力用に整形された公開鍵パラメータ</returns>
        public static string FormatKeyIdentifier(byte[] argKeyIdentifier)
        {
            if (argKeyIdentifier == null)
            {
                return "null";
            }

            // Example: bytes {0x0A, 0xFF} give "0A-FF", which is lowercased to "0a-ff" and then
            // becomes "0a:ff".
            return BitConverter.ToString(argKeyIdentifier).ToLower().Replace("-", ":");
        }
    }
}

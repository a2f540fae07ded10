using Org.BouncyCastle.Asn1.X509;

using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// X.509 証明書．各メソッドの引数・返却値の型，処理の内容，例外等は，
    /// <a href="http://java.sun.com/products/jdk/1.4/docs/api/java/security/cert/X509Certificate.html">java.security.cert.X509Certificate</a> を参照すること．
    /// </summary>
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509Utils" />
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509CRL" />
    public class EbX509Certificate : X509Certificate2
    {
        /// <summary>
        /// The certificate
        /// </summary>
        internal X509Certificate2 certificate;

        /// <summary>
        /// <see cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509Certificate"/> のインスタンスを生成する．
        /// </summary>
        /// <param name="argCertificate">X.509 証明書</param>
        public EbX509Certificate(X509Certificate2 argCertificate) : base(argCertificate)
        {
            // The wrapped copy is what every method reads. The base class state is used only where
            // it is not overridden.
            this.certificate = argCertificate;
        }

        /// <summary>
        /// <see cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509Certificate"/> のインスタンスを生成する．
        /// </summary>
        /// <param name="argCertificate">DER 形式の byte 配列で与えられた X.509 証明書</param>
        public EbX509Certificate(byte[] argCertificate) : base(argCertificate)
        {
            this.certificate = new X509Certificate2(argCertificate);
        }

        /// <summary>
        /// DER（Distinguished Encoding Rules）に従ってエンコードされたこの証明書を返す．
        /// </summary>
        /// <returns>DER に従ってエンコードされたこの証明書．</returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] GetEncoded()
        {
            // Each BouncyCastle call converts the certificate again, because no converted form is
            // kept between calls.
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetEncoded();
        }

        /// <summary>
        /// この証明書に対する署名を確認する．
        /// </summary>
        /// <param name="key">この証明書に対して署名を確認した際に使われたと主張している公開鍵．</param>
        /// <exception cref="System.Exception"></exception>
        public void Verify(PublicKey key)
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            // Rebuilds SubjectPublicKeyInfo from the .NET key's OID, its parameters and its raw
            // key bits. EncodedParameters must hold parseable DER, or FromByteArray throws.
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter nativePK = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(
                new Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                    new Org.BouncyCastle.Asn1.DerObjectIdentifier(key.Oid.Value),
                    Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(key.EncodedParameters.RawData)), key.EncodedKeyValue.RawData));
            nativeCert.Verify(nativePK);
        }

        /// <inheritdoc />
        public override string ToString()
        {
            return certificate.ToString();
        }

        /// <inheritdoc />
        public override byte[] GetPublicKey()
        {
            return certificate.GetPublicKey();
        }

        /// <summary>
        /// 証明書の有効期限の確認を現在の時刻を使用して行う。
        /// </summary>
        /// <exception cref="System.Exception"></exception>
        public void CheckValidity()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            nativeCert.CheckValidity();
        }

        /// <summary>
        /// 与えられた日時を使用した証明書の有効期限の確認を行います。
        /// </summary>
        /// <param name="date">チェックを行う日時。</param>
        /// <exception cref="System.Exception"></exception>
        public void CheckValidity(DateTime date)
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            // BouncyCastle compares in UTC, so a local time is converted first.
            nativeCert.CheckValidity(date.ToUniversalTime());
        }

        /// <summary>
        /// この証明書のバージョン (バージョン番号) を返します。
        /// </summary>
        /// <returns>この証明書のバージョン。</returns>
        /// <exception cref="System.Exception"></exception>
        public int GetVersion()
        {
            return this.certificate.Version;
        }

        /// <inheritdoc />
        public override byte[] GetSerialNumber()
        {
            return this.certificate.GetSerialNumber();
        }

        /// <summary>
        /// この証明書を発行した人の識別名 (issuerDN) を返す．
        /// </summary>
        /// <returns>この証明書を発行した人の識別名．</returns>
        public Principal GetIssuerDN()
        {
            // RFC 2253 output is written in reverse order, most specific attribute first.
            return new EbPrincipal(Org.BouncyCastle.X509.PrincipalUtilities.GetIssuerX509Principal(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate)).ToString(true, X509Name.RFC2253Symbols));
        }

        /// <summary>
        /// この証明書を使う人の識別名 (subjectDN) を返す．
        /// </summary>
        /// <returns>この証明書を使う人の識別名．</returns>
        public Principal GetSubjectDN()
        {
            return new EbPrincipal(Org.BouncyCastle.X509.PrincipalUtilities.GetSubjectX509Principal(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate)).ToString(true, X509Name.RFC2253Symbols));
        }

        /// <summary>
        /// この証明書によって使用されているサブジェクトの X500Principal を返します。
        /// </summary>
        /// <returns>所有しているサブジェクDN。空の場合があります。</returns>
        public X509Name GetSubjectX500Principal()
        {
            return Org.BouncyCastle.X509.PrincipalUtilities.GetSubjectX509Principal(Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate));
        }

        /// <summary>
        /// 証明書が有効になる日時を返す．
        /// </summary>
        /// <returns>証明書が有効になる日時．</returns>
        public DateTime GetNotBefore()
        {
            return certificate.NotBefore;
        }

        /// <summary>
        /// 証明書が期限切れとなる日時を返す．
        /// </summary>
        /// <returns>証明書が期限切れとなる日時．</returns>
        public DateTime GetNotAfter()
        {
            return certificate.NotAfter;
        }

        /// <summary>
        /// TBS （To-be-signed）証明書を抽出して返す．
        /// </summary>
        /// <returns>TBS 証明書．</returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] GetTBSCertificate()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetTbsCertificate();
        }

        /// <summary>
        /// 署名を抽出して返す．
        /// </summary>
        /// <returns>署名．</returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] GetSignature()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetSignature();
        }

        /// <summary>
        /// この証明書を検証するために認証局によって使用される署名アルゴリズムの名前を返す．
        /// </summary>
        /// <returns>認証局による署名アルゴリズムの名前．</returns>
        public string GetSigAlgName()
        {
            return certificate.SignatureAlgorithm.FriendlyName;
        }

        /// <summary>
        /// 認証局による署名アルゴリズムの ASN.1 オブジェクト識別子の文字列表記を返す．
        /// </summary>
        /// <returns>認証局による署名アルゴリズムの ASN.1 オブジェクト識別子の文字列表記．</returns>
        public string GetSigAlgOID()
        {
            return certificate.SignatureAlgorithm.Value.ToString();
        }

        /// <summary>
        /// この証明書の署名アルゴリズムのパラメータを ASN.1 DER 形式で符号化して返す。
        /// </summary>
        /// <returns>この証明書の署名アルゴリズムのパラメータ。</returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] GetSigAlgParams()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            byte[] sigAlgParams = nativeCert.GetSigAlgParams();

            // パラメータがNULLの場合は、nullを返却しJAVA版と同じ処理となるようにする
            if (sigAlgParams != null && sigAlgParams.SequenceEqual(Org.BouncyCastle.Asn1.DerNull.Instance.GetDerEncoded()))
            {
                sigAlgParams = null;
            }

            return sigAlgParams;
        }

        /// <summary>
        /// 証明書のissuerUniqueIDフィールドの内容を返す．
        /// このフィールドは # 2584 で定義されているX.509証明書の拡張フィールドである．
        /// </summary>
        /// <returns>証明書のissuerUniqueIDフィールド．</returns>
        public bool[] GetIssuerUniqueID()
        {
            Org.BouncyCastle.Asn1.DerBitString issuerBitStr = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate).IssuerUniqueID;

            if (issuerBitStr != null)
            {
                var issuerBits = issuerBitStr.GetBytes();

                // The result has one bool per meaningful bit, most significant bit first. For
                // example, 2 bytes with 3 pad bits give 13 entries.
                var output = new bool[issuerBits.Length * 8 - issuerBitStr.PadBits];
                for (int i = 0; i != output.Length; i++)
                {
                    output[i] = (issuerBits[i / 8] & (0x80 >> (i % 8))) != 0;
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// 証明書のsubjectUniqueIDフィールドの内容を返す．
        /// このフィールドは # 2584 で定義されているX.509証明書の拡張フィールドである．
        /// </summary>
        /// <returns>証明書のsubjectUniqueIDフィールド．</returns>
        public bool[] GetSubjectUniqueID()
        {
            Org.BouncyCastle.Asn1.DerBitString subjectBitStr = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate).SubjectUniqueID;
            if (subjectBitStr != null)
            {
                var subjectBits = subjectBitStr.GetBytes();

                var output = new bool[subjectBits.Length * 8 - subjectBitStr.PadBits];
                for (int i = 0; i != output.Length; i++)
                {
                    output[i] = (subjectBits[i / 8] & (0x80 >> (i % 8))) != 0;
                }

                return output;
            }

            return null;
        }

        /// <summary>
        /// keyUsage拡張に指定されているvalidationの方法を返す．
        /// keyUsage拡張が具体化されていない場合はnullを返す．
        /// このフィールドは # 2459 で定義されているX.509証明書の拡張フィールドである．
        /// </summary>
        /// <returns>validationの方法</returns>
        public bool[] GetKeyUsage()
        {
            return Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate).GetKeyUsage();
        }

        /// <summary>
        /// extendedKeyUsageフィールドを返す．該当フィールドが具体化されていない場合は null を返す．
        /// </summary>
        /// <returns>証明書に指定されているすべてのextended key purpose object</returns>
        /// <exception cref="System.Exception"></exception>
        public System.Collections.Generic.List<string> GetExtendedKeyUsage()
        {
            // BouncyCastle gives the key purposes as OID strings, or null when the extension is absent.
            return Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate).GetExtendedKeyUsage()?.Cast<string>().ToList();
        }

        /// <summary>
        /// 認証局の証明書の basicConstraints の拡張フィールドの内容を取得する
        /// </summary>
        /// <returns>basicConstraints</returns>
        public int GetBasicConstraints()
        {
            return Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate).GetBasicConstraints();
        }

        /// <summary>
        /// この証明書が処理できないcritical extensionsを含んでいるかどうかを確認する．
        /// このメソッドは現時点では常に例外を投げる。
        /// </summary>
        /// <returns>この証明書にサポートされていない重要な拡張フィールドが含まれている場合はtrue．</returns>
        /// <exception cref="System.InvalidOperationException">不正な操作。</exception>
        public bool HasUnsupportedCriticalExtension()
        {
            // Always throws, so callers cannot use it to find out anything.
            throw new InvalidOperationException();
        }

        /// <summary>
        /// 証明書の critical extension に含まれている ObjectId の集合を返す．
        /// </summary>
        /// <returns>この証明書の critical extension の ObjectId．</returns>
        /// <exception cref="System.Exception"></exception>
        public Org.BouncyCastle.Utilities.Collections.ISet GetCriticalExtensionOIDs()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetCriticalExtensionOids();
        }

        /// <summary>
        /// 証明書の non-critical extension に含まれている ObjectId の集合を返す．
        /// </summary>
        /// <returns>この証明書の non-critical extension の ObjectId．</returns>
        /// <exception cref="System.Exception"></exception>
        public Org.BouncyCastle.Utilities.Collections.ISet GetNonCriticalExtensionOIDs()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetNonCriticalExtensionOids();
        }

        /// <summary>
        /// 指定された ObjectId 拡張フィールドの値を取得する．
        /// </summary>
        /// <param name="oid">この証明書の拡張フィールドに対する ObjectId．</param>
        /// <returns>この証明書から抽出された拡張フィールドの DER エンコード済みの値．</returns>
        /// <exception cref="System.Exception"></exception>
        public byte[] GetExtensionValue(string oid)
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            Org.BouncyCastle.Asn1.DerObjectIdentifier derOid = new Org.BouncyCastle.Asn1.DerObjectIdentifier(oid);

            // An absent extension gives null. The bytes returned are the OCTET STRING wrapper, not
            // the inner value.
            return nativeCert.GetExtensionValue(derOid)?.GetEncoded();
        }

        /// <summary>
        /// この証明書の SubjectAltName 拡張フィールドの値を返す．
        /// </summary>
        /// <returns>この証明書から抽出された SubjectAltName 拡張フィールドの値．</returns>
        /// <exception cref="System.Exception"></exception>
        public System.Collections.ICollection GetSubjectAlternativeNames()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetSubjectAlternativeNames();
        }

        /// <summary>
        /// この証明書の IssuerAltName 拡張フィールドの値を返す．
        /// </summary>
        /// <returns>この証明書から抽出された IssuerAltName 拡張フィールドの値．</returns>
        /// <exception cref="System.Exception"></exception>
        public System.Collections.ICollection GetIssuerAlternativeNames()
        {
            Org.BouncyCastle.X509.X509Certificate nativeCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(certificate);
            return nativeCert.GetIssuerAlternativeNames();
        }

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            // Compares only with the wrapped certificate's own Equals, so the result depends on
            // the other object's type.
            return certificate.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return certificate.GetHashCode();
        }
    }
}

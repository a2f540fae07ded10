using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Numerics;
using System.Security.Cryptography.X509Certificates;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// X.509 CRL（証明書失効リスト）．各メソッドの引数・返却値の型，処理の内容，例外等は，
    /// <a href="http://java.sun.com/products/jdk/1.4/docs/api/java/security/cert/X509Certificate.html">java.security.cert.X509Certificate</a>
    ///  を参照すること．
    /// </summary>
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509CRL" />
    /// <seealso cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509Utils" />
    public class EbX509CRL : Org.BouncyCastle.X509.X509Crl
    {
        /// <summary>
        /// Position of the issuer inside tbsCertList.
        /// </summary>
        internal static readonly int TBS_CERTLIST_ISSUER = 2;

        /// <summary>
        /// 内包している CRL
        /// </summary>
        internal Org.BouncyCastle.X509.X509Crl crl;

        /// <summary>
        /// The base is re-parsed from the encoded bytes, while the given instance is kept for
        /// delegation. The two represent the same CRL.
        /// </summary>
        public EbX509CRL(Org.BouncyCastle.X509.X509Crl argCrl) : base(Org.BouncyCastle.Asn1.X509.CertificateList.GetInstance(Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(argCrl.GetEncoded())))
        {
            this.crl = argCrl;
        }

        /// <summary>
        /// <see cref="jp.or.telredor.ebidfw.common.utility.crypto.EbX509CRL"/> のインスタンスを生成する．
        /// </summary>
        /// <param name="argCrl">X.509 CRL</param>
        public EbX509CRL(byte[] argCrl) : base(Org.BouncyCastle.Asn1.X509.CertificateList.GetInstance((Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(argCrl))))
        {
            Org.BouncyCastle.X509.X509CrlParser crlParser = new Org.BouncyCastle.X509.X509CrlParser();
            // The CRL is parsed twice, once for the base and once for this field. Bytes that are
            // not a CRL fail in the base parse first.
            this.crl = crlParser.ReadCrl(argCrl);
        }

        /// <summary>  
        /// DER（Distinguished Encoding Rules）に従ってエンコードされた CRL を返す．
        /// </summary>
        /// <returns>DER に従ってエンコードされた CRL．</returns>
        public override byte[] GetEncoded()
        {
            return crl.GetEncoded();
        }

        /// <summary>
        /// CRL 署名が指定された公開鍵を使用して行われたことを検証し，
        /// CRL が署名なしでデータの変更がないことを確認する．
        /// 通常，エントリの量の制限がない公開鍵証明の発行を管理するために使用される．
        /// </summary>
        /// <param name="key">CA の公開鍵．</param>
        /// <exception cref="System.Exception"></exception>
        public void Verify(PublicKey key)
        {
            // Key rebuilding follows the same rules as EbX509Certificate.Verify.
            Org.BouncyCastle.Crypto.AsymmetricKeyParameter nativePK = Org.BouncyCastle.Security.PublicKeyFactory.CreateKey(
                new Org.BouncyCastle.Asn1.X509.SubjectPublicKeyInfo(new Org.BouncyCastle.Asn1.X509.AlgorithmIdentifier(
                    new Org.BouncyCastle.Asn1.DerObjectIdentifier(key.Oid.Value),
                    Org.BouncyCastle.Asn1.Asn1Object.FromByteArray(key.EncodedParameters.RawData)), key.EncodedKeyValue.RawData));
            crl.Verify(nativePK);
        }
        /// <summary>
        /// この CRL のバージョン (バージョン番号) を返す．
        /// </summary>
        /// <returns>この CRL のバージョン．</returns>
        public int GetVersion()
        {
            return crl.Version;
        }

        /// <summary>
        ///  この CRL を発行した人の識別名 (issuerDN) を返す．
        /// </summary>
        /// <returns>この CRL を発行した人の識別名．</returns>
        public Principal GetIssuerDN()
        {
            return new EbPrincipal(Org.BouncyCastle.X509.PrincipalUtilities.GetIssuerX509Principal(crl).ToString(true, Org.BouncyCastle.Asn1.X509.X509Name.RFC2253Symbols));
        }

        /// <summary>
        /// この CRL によって使用されたサブジェクトの X500Principal を返します。
        /// </summary>
        /// <returns>サブジェクトの所有者。</returns>
        public Org.BouncyCastle.Asn1.X509.X509Name GetIssuerX500Principal()
        {
            return Org.BouncyCastle.X509.PrincipalUtilities.GetIssuerX509Principal(crl);
        }

        /// <summary>
        ///  この CRL の文字列表記を返す．
        /// </summary>
        /// <returns>この CRL の文字列表記</returns>
        public override string ToString()
        {
            return crl.ToString();
        }

        /// <summary>
        /// CRL の最新日時を返す．
        /// </summary>
        /// <returns>この CRL の最新日時．</returns>
        public DateTime GetThisUpdate()
        {
            return crl.ThisUpdate;
        }

        /// <summary>
        /// 次回 CRL が更新される日時を返す．存在しない場合は null を返す．
        /// </summary>
        /// <returns>次回 CRL が更新される日時．</returns>
        public DateTime GetNextUpdate()
        {
            // Throws InvalidOperationException when the CRL has no nextUpdate, instead of
            // returning null as documented.
            return crl.NextUpdate.Value;
        }

        /// <summary>
        /// 指定されたシリアル番号と一致する失効の記述内容を返す．
        /// </summary>
        /// <param name="serialNumber">失効の記述内容を取得するシリアル番号．</param>
        /// <returns>シリアル番号が一致する失効の記述内容．</returns>
        public Org.BouncyCastle.X509.X509CrlEntry GetRevokedCertificate(BigInteger serialNumber)
        {
            // Converted through its decimal string because the two BigInteger types do not share a
            // representation. For example, 255 becomes "255".
            Org.BouncyCastle.Math.BigInteger bigInteger = new Org.BouncyCastle.Math.BigInteger(serialNumber.ToString());
            return crl.GetRevokedCertificate(bigInteger);
        }

        /// <summary>
        /// この CRL の失効の記述内容の集合を返す．
        /// </summary>
        /// <returns>この CRL の失効の記述内容の集合．</returns>
        public override Org.BouncyCastle.Utilities.Collections.ISet GetRevokedCertificates()
        {
            return crl.GetRevokedCertificates();
        }

        /// <summary>
        /// the raw bytes of the tbsCertList data.
        /// </summary>
        /// <returns>tbsCertList データの生バイト列。</returns>
        public override byte[] GetTbsCertList()
        {
            return crl.GetTbsCertList();
        }

        /// <summary>
        /// the raw bytes of the actual signature bits.
        /// </summary>
        /// <returns>実際の署名ビットの生バイト列。</returns>
        public override byte[] GetSignature()
        {
            return crl.GetSignature();
        }

        /// <summary>
        /// この CRL を検証する際に使用された署名アルゴリズムの識別名を返す．
        /// </summary>
        /// <returns>この CRL を検証する際に使用された署名アルゴリズムの識別名．</returns>
        public string GetSigAlgName()
        {
            return new System.Security.Cryptography.Oid(crl.SigAlgOid).FriendlyName;
        }

        /// <summary>
        /// この CRL を検証する際に使用された署名アルゴリズムの ASN.1 OID を返す．
        /// </summary>
        /// <returns>この CRL を検証する際に使用された署名アルゴリズムの ASN.1 OID．</returns>
        public string GetSigAlgOID()
        {
            return crl.SigAlgOid;
        }

        /// <summary>
        /// CRL のアルゴリズム固有のパラメータを DER 形式でエンコードして返す．
        /// </summary>
        /// <returns>CRL のアルゴリズム固有のパラメータ．</returns>
        public override byte[] GetSigAlgParams()
        {
            byte[] sigAlgParams = crl.GetSigAlgParams();

            // パラメータがNULLの場合は、nullを返却しJAVA版と同じ処理となるようにする
            if (sigAlgParams != null && sigAlgParams.SequenceEqual(Org.BouncyCastle.Asn1.DerNull.Instance.GetDerEncoded()))
            {
                sigAlgParams = null;
            }

            return sigAlgParams;
        }

        /// <summary>
        /// 指定された証明書が CRL 上でリボークされているかどうかを返す．
        /// </summary>
        /// <param name="cert">この CRL に対する検査対象の証明書．</param>
        /// <returns>指定された証明書がリボークされている場合は true．</returns>
        public bool IsRevoked(X509Certificate2 cert)
        {
            Org.BouncyCastle.X509.X509Certificate castCert = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(cert);
            return crl.IsRevoked(castCert);
        }

        /// <summary>
        /// この CRL の critical extension に含まれている ObjectId の集合を返す．
        /// </summary>
        /// <returns>この CRL の critical extension に含まれている ObjectId の集合．</returns>
        public Org.BouncyCastle.Utilities.Collections.ISet GetCriticalExtensionOIDs()
        {
            return crl.GetCriticalExtensionOids();
        }

        /// <summary>
        /// この CRL の non-critical extension に含まれている ObjectId の集合を返す．
        /// </summary>
        /// <returns>この CRL の non-critical extension に含まれている ObjectId の集合．</returns>
        public Org.BouncyCastle.Utilities.Collections.ISet GetNonCriticalExtensionOIDs()
        {
            return crl.GetNonCriticalExtensionOids();
        }

        /// <summary>
        /// 指定された ObjectId 拡張フィールドの値を取得する．
        /// </summary>
        /// <param name="oid">この CRL の拡張フィールドに対する ObjectId．</param>
        /// <returns>拡張フィールドの DER エンコード済みの値．</returns>
        public override Org.BouncyCastle.Asn1.Asn1OctetString GetExtensionValue(Org.BouncyCastle.Asn1.DerObjectIdentifier oid)
        {
            // The field is null only while the base constructor runs, so the base value covers
            // calls made during construction.
            if (crl != null)
            {
                return crl.GetExtensionValue(oid);
            }
            else
            {
                return base.GetExtensionValue(oid);
            }
        }

        /// <inheritdoc />
        public override bool Equals(object other)
        {
            // Uses the wrapped CRL's equality, so the result depends on the other object's type.
            return crl.Equals(other);
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return crl.GetHashCode();
        }
    }
}

/*
 * Facade over EbXMLEncryptedFactorySpi. GetInstance creates a new factory with a fresh Spi, and
 * each Generate method forwards its spec to that Spi unchanged and returns the Spi's result.
 */
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    /// <summary>
    /// <para>タイトル: EbXML暗号文生成用 DOMファクトリ実装 クラス</para>
    /// <para>説明: EbXMLにおける暗号文・署名生成用 ファクトリスキーマ実装（EbXMLEncryptedFactorySpi）を扱うクラスである。</para>
    /// 
    /// 
    /// <para>
    /// Created: 2006/02/20
    /// </para>
    /// 
    /// </summary>
    public class EbXMLEncryptedFactory
    {

        internal EbXMLEncryptedFactorySpi encryptedFactorySpi;

        /// <summary>
        /// Internal, so code outside the assembly obtains instances through GetInstance.
        /// </summary>
        internal EbXMLEncryptedFactory(EbXMLEncryptedFactorySpi argEncryptedFactorySpi)
        {
            this.encryptedFactorySpi = argEncryptedFactorySpi;
        }

        /// <summary>
        /// Returns a new factory and Spi on every call; no instance is shared between calls.
        /// </summary>
        public static EbXMLEncryptedFactory GetInstance()
        {
            return new EbXMLEncryptedFactory(new EbXMLEncryptedFactorySpi());
        }

        public EbXMLEncryptedData GenerateEncryptedData(EbXMLEncodedSpec argEncodedSpec)
        {
            return encryptedFactorySpi.GenerateEncryptedData(argEncodedSpec);
        }

        public EbXMLEncryptedKeyInfo GenerateEncryptedKeyInfo(EbXMLEncodedSpec argEncodedSpec)
        {
            return encryptedFactorySpi.GenerateEncryptedKeyInfo(argEncodedSpec);
        }

        public EbXMLSignature GenerateSignature(EbXMLEncodedSpec argEncodedSpec)
        {
            return encryptedFactorySpi.GenerateSignature(argEncodedSpec);
        }
    }
}

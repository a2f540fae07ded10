using System.Reflection;
namespace jp.or.telredor.ebidfw.common.utility.crypto
{
	// EbDefaultUsefulEncryptionKitCRL
	// : Class to get the objects which encrypt and sign for certificate revocation list handling.
	// : The encryption and signature unit class is loaded from the given DLL.
    public class EbDefaultUsefulEncryptionKitCRL : EbUsefulEncryptionKit
	{

		#region Member variables
		
		// Encryption and signature unit class path
		internal string encryptionUtilsClassName;

		// Encryption and signature unit DLL path
		internal string encryptionUtilsClassNameDll;

		#endregion

		#region Constructor
		// Constructor
		// argEncryptionUtilsClassName	   	:  Encryption and signature unit class path
		// argEncryptionUtilsClassNameDll	: Encryption and signature unit DLL path
		public EbDefaultUsefulEncryptionKitCRL(string argEncryptionUtilsClassName, string argEncryptionUtilsClassNameDll) 
		{
			encryptionUtilsClassName = argEncryptionUtilsClassName;
			encryptionUtilsClassNameDll = argEncryptionUtilsClassNameDll;
		}

		#endregion

		#region Method
		// Get the encryption and signature algorithm unit class instance.
		// return parameter	: Encryption and signature algorithm unit class instance
        public EbAlgorithmUtils CreateAlgorithmUtils() 
		{
            // A new algorithm unit is created on every call; nothing is cached.
            return new EbAlgorithmUtils();
        }

        // Acquisition of instance of encryption and signature unit class
        // return parameter：Encryption and signature unit class instance
        public EbEncryptionUtils CreateEncryptionUtils() 
		{
			// The DLL is loaded by file path and the class is created by its full name;
			// CreateInstance returns null when the name is not found, and the cast then yields
			// null. The loaded unit is always wrapped in EbEncryptionUtilsCRL before it is
			// returned.
			EbEncryptionUtils encryptionUtils = (EbEncryptionUtils)Assembly.LoadFile(encryptionUtilsClassNameDll).CreateInstance(encryptionUtilsClassName);
			return new EbEncryptionUtilsCRL(encryptionUtils);
        }

        // Acquisition of instance of encryption syntax class
        // argEncryptionUtils	: Encryption and signature unit class instance
		// argAlgorithmUtils	: Encryption and signature algorithm unit class instance
		// return parameter		: Encryption syntax class instance
        public EbCryptoMessageSyntax CreateCryptoMessageSyntax(EbEncryptionUtils argEncryptionUtils, EbAlgorithmUtils argAlgorithmUtils) 
		{
            // The syntax object is built from whatever units the caller passes, so units from this
            // kit and from other kits can be mixed.
            return new EbXMLDomCryptoMessageSyntax(argEncryptionUtils, argAlgorithmUtils);
        }

		#endregion
	}
}

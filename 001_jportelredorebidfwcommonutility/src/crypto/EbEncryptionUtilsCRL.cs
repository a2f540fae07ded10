/*
 * Checks a certificate's signature algorithm and then its validity, taking one of three routes: a
 * revocation-list URI found for the certificate, the wrapped utility called without a URI, or a
 * custom checker class loaded by reflection and cached. Configuration is read once in the
 * constructor through EbEncryptionEnvironment. The revocation-list properties and the custom
 * checker are created on first need and kept in fields. Debug text goes to log4net only when the
 * environment's debug setting is on.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using jp.or.telredor.ebidfw.common.exception;
using log4net;
using System.Reflection;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Utilities.Encoders;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbEncryptionUtilsCRL : EbEncryptionUtilsWrapper
    {
        private static readonly string className = "EbEncryptionUtilsCRL";

        public static readonly string EnvironmentKeyNameVerifyCertClassName = "VerifyCertClassName";
        private static readonly string environmentKeyNameDebugCrl = "DebugCRL";

        internal EbMultiTrustProperties crlsProperties;
        internal string verifyCertClassName = null;
        /// <summary>
        /// Optional DLL path taken from the "class|dll" setting; null means the class is resolved
        /// without loading a file.
        /// </summary>
        internal string verifyCertClassNameDll = null;
        internal EbVerifyCert verifyCert;

        internal bool isDebugCRL = false;

        internal bool isDebugOn = false;
        internal bool isDebugTrace = false;
        internal bool isDebugPrint = false;
        internal bool isDebugDetail = false;

        private static readonly ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        public EbEncryptionUtilsCRL(EbEncryptionUtils argEncrytionUtils) : base(argEncrytionUtils)
        {
            LoadProperties();
        }

        internal void LoadProperties()
        {
            EbEncryptionEnvironment properties = EbEncryptionEnvironment.GetInstance(className);

            string verifyCertClassNameValue = properties.GetEnvironment(EnvironmentKeyNameVerifyCertClassName, null);
            if(verifyCertClassNameValue != null)
            {
                // The setting is split on "|": "A.B.Checker|checker.dll" gives a class name and a
                // DLL path. A value with one part, or with three or more, keeps only the first
                // part as the class name and leaves the DLL path null.
                string[] verifyCertClassNameArray = verifyCertClassNameValue.Split(new string[] { "|" }, StringSplitOptions.None);
                if(verifyCertClassNameArray.Length == 2)
                {
                    verifyCertClassName = verifyCertClassNameArray[0];
                    verifyCertClassNameDll = verifyCertClassNameArray[1];
                }
                else
                {
                    verifyCertClassName = verifyCertClassNameArray[0];
                }
            }

            isDebugOn = properties.IsDebugOn();
            isDebugTrace = properties.IsDebugTrace();
            isDebugPrint = properties.IsDebugPrint();
            isDebugDetail = properties.IsDebugDetail();

            // Read under the environment class name like the other keys, with the current false as
            // the default; a value other than true/false throws FormatException.
            isDebugCRL = properties.GetEnvironmentBoolean(environmentKeyNameDebugCrl, isDebugCRL);

            if (isDebugPrint)
            {
                Debug("LoadProperties()", "verifyCertClassName=" + verifyCertClassName);
            }
        }

        public override bool VerifyCert(byte[] argCert)
        {
            X509Certificate2 cert = new X509Certificate2(argCert);

            // Runs before any revocation lookup, on every route through this method.
            this.VerifyCertSignAlgorithm(cert);

            string uri = null;

            // Loaded lazily. A failure is only logged and leaves the field null, so this call
            // continues without a URI and the next call tries again.
            if (crlsProperties == null)
            {
                try
                {
                    crlsProperties = EbMultiTrustProperties.GetInstance(EbMultiTrustProperties.Crls);
                }
                catch (Exception t)
                {
                    logger.Warn("予期しないエラーが発生しました",t);
                }
            }

            if (crlsProperties != null)
            {
                uri = crlsProperties.GetUri(cert);
            }

            if (isDebugPrint)
            {
                Debug("VerifyCert(X509Certificate2)", "uri=" + uri);
            }

            // A blank or whitespace-only URI counts as none and goes to the fallback branch.
            if (uri != null && uri.Trim().Length != 0)
            {
                X509Crl crl = null;
                // With DebugCRL on, the list is loaded separately here, only so it can be printed
                // and, on failure, searched for the certificate's revocation entry.
                if (isDebugCRL)
                {
                    crl = crlsProperties.LoadCRL(uri);
                    Debug("VerifyCert(X509Certificate2)", crl.ToString());
                }

                bool result = false;
                try
                {
                    result = encryptionUtils.VerifyCert(cert.Export(X509ContentType.Cert), uri);
                }
                catch (Exception)
                {
                    if (isDebugCRL)
                    {
                        byte[] tmp = cert.GetSerialNumber();
                        // X509Certificate2 returns the serial number least-significant byte first;
                        // reversing it gives the big-endian order that BouncyCastle's BigInteger
                        // expects.
                        Array.Reverse(tmp);
                        X509CrlEntry entry = crl.GetRevokedCertificate(new BigInteger(tmp));
                        Debug("VerifyCert(X509Certificate2)", entry.RevocationDate + "");
                    }
                    // Rethrows the original exception, with its stack trace intact, after the
                    // debug output.
                    throw;
                }
                return result;
            }
            else
            {
                if (verifyCertClassName == null || verifyCertClassName.Trim().Length == 0)
                {
                    // With no URI and no custom class, the wrapped utility receives the URI as it
                    // is, null or blank.
                    return encryptionUtils.VerifyCert(cert.Export(X509ContentType.Cert), uri);
                }
                else
                {
                    // The checker instance is created once and reused for later certificates.
                    if (verifyCert == null)
                    {

                        try
                        {
                            Assembly assembly;
                            if (verifyCertClassNameDll == null)
                            {
                                // Without a DLL path, Type.GetType needs an assembly-qualified
                                // name unless the type is in this assembly or the core library; a
                                // null result surfaces as an exception caught below.
                                assembly = Type.GetType(verifyCertClassName).Assembly;
                            }
                            else
                            {
                                assembly = Assembly.LoadFile(verifyCertClassNameDll);
                            }

                            verifyCert = (EbVerifyCert)assembly.CreateInstance(verifyCertClassName);
                        }
                        catch (Exception t)
                        {
                            // Load and cast failures are rethrown as EbEncryptionException naming
                            // the configured class.
                            throw new EbEncryptionException(className + "#VerifyCert(X509Certificate2) :verifyCertClassName=" + verifyCertClassName + "[Exception][" + t.Message + "]", t);
                        }
                    }
                    return verifyCert.VerifyCert(cert);
                }
            }
        }

        internal void VerifyCertSignAlgorithm(X509Certificate2 argCert)
        {
            // The certificate is converted to BouncyCastle form only to read its signature
            // algorithm OID.
            string sigAlgOid = Org.BouncyCastle.Security.DotNetUtilities.FromX509Certificate(argCert).SigAlgOid;

            EbAlgorithmUtils algorithm = new EbAlgorithmUtils();
            algorithm.ValidateVerifyCertByOid(sigAlgOid,2048);
        }

        internal void Debug(string argMethod, string argMessage)
        {
            if (!isDebugOn)
            {
                return;
            }

            // Local time with milliseconds, followed by the class, method and message, separated
            // by spaces.
            string message = DateTime.Now.ToString("yyyy/MM/dd' 'HH:mm:ss.fff") + " "
                                                             + className + " "
                                                             + argMethod + " " + argMessage;

            logger.Debug(message);
        }
    }
}

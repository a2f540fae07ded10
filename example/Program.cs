using System;
using System.IO;
using System.Text;
using jp.or.telredor.ebidfw.common.utility.crypto;

namespace Example
{
    /// <summary>
    /// Signs an XML file with the card named in ebid.properties and verifies the result.
    /// Usage: mono Example.exe FILE.xml PIN
    /// </summary>
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: Example.exe FILE.xml PIN");
                return 2;
            }
            EbUsefulEncryption service = EbUsefulEncryptionFactory.GetInstance();
            service.SetPin(args[1]);
            EbCryptoMessageSyntax syntax = service.GetCryptoMessageSyntax();
            syntax.InitSign(File.ReadAllBytes(args[0]));
            byte[] signed = syntax.GetSignedData();
            bool verified = syntax.VerifySignedData(signed, service.GetCertificate(), false);

            Console.WriteLine(Encoding.UTF8.GetString(signed));
            Console.WriteLine("verified: " + verified);
            return verified ? 0 : 1;
        }
    }
}

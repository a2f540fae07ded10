/*
 * Serializable holder that pairs the algorithm definition chosen for a digest with the digest
 * bytes; CreateHash fills both. The setters store the references they are given, so a later change
 * to the caller's array shows through GetDigest.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using jp.or.telredor.ebidfw.common.exception;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Crypto.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Utilities.Encoders;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    [Serializable]
    public class EbMessageDigest
    {
        internal EbAlgorithmDefine algorithmDefine;
        internal byte[] digest;

        public EbAlgorithmDefine GetAlgorithmDefine()
        {
            return algorithmDefine;
        }

        public void SetAlgorithmDefine(EbAlgorithmDefine algorithmDefine)
        {
            this.algorithmDefine = algorithmDefine;
        }

        public byte[] GetDigest()
        {
            return digest;
        }

        public void SetDigest(byte[] digest)
        {
            this.digest = digest;
        }
    }
}

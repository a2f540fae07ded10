/*
 * Wraps another EbEncryptionUtils and forwards calls to it, so subclasses such as the
 * revocation-list checker can override single operations and inherit the rest. A few methods
 * change the call on the way. The IV-based encrypt and decrypt and the sized key generation turn
 * any exception into NoSuchAlgorithmException. Sign and GetCertificate use slot 1.
 * RestoreSymmetricKey does not reach the wrapped object at all.
 */
using System;
using jp.or.telredor.ebidfw.common.utility.crypto;
using System.Security.Cryptography.X509Certificates;
using Org.BouncyCastle.Security;
using jp.or.telredor.ebidfw.common.exception;

namespace jp.or.telredor.ebidfw.common.utility.crypto
{
    public class EbEncryptionUtilsWrapper : EbEncryptionUtils
    {
        /// <summary>
        /// Fixed slot passed to the wrapped Sign and GetCertificate in place of the caller's
        /// argSlot.
        /// </summary>
        internal static readonly int SlotNo = 1;

        internal EbEncryptionUtils encryptionUtils;
        public EbEncryptionUtilsWrapper(EbEncryptionUtils argEncrytionUtils)
        {
            encryptionUtils = argEncrytionUtils;
        }

        public byte[] GetDigest(byte[] argDataBytes, string argAlgorithm)
        {
            return encryptionUtils.GetDigest(argDataBytes, argAlgorithm);
        }

        public byte[] Encrypt(byte[] argData, byte[] argKey, string argAlgorithm)
        {
            return encryptionUtils.Encrypt(argData, argKey, argAlgorithm);
        }

        public byte[] Encrypt(byte[] argDataBytes, byte[] argKey, byte[] argIV, string argAlgorithm)
        {
            try
            {
                return encryptionUtils.Encrypt(argDataBytes, argKey, argIV, argAlgorithm);
            }
            catch (Exception e)
            {
                // The new exception carries only the original message, so callers see
                // NoSuchAlgorithmException whatever failed, including a bad key or IV.
                throw new NoSuchAlgorithmException(e.Message);
            }
        }

        public byte[] Decrypt(byte[] argEncryptedData, byte[] argKey, string argAlgorithm)
        {
            return encryptionUtils.Decrypt(argEncryptedData, argKey, argAlgorithm);
        }

        public byte[] Decrypt(byte[] argEncryptedBytes, byte[] argKey, byte[] argIV, string argAlgorithm)
        {
            try
            {
                return encryptionUtils.Decrypt(argEncryptedBytes, argKey, argIV, argAlgorithm);
            }
            catch (Exception e)
            {
                // Same translation as in Encrypt: only the message of the wrapped failure is kept.
                throw new NoSuchAlgorithmException(e.Message);
            }
        }

        public byte[] GetSymmetricKey(string argAlgorithm)
        {
            return encryptionUtils.GetSymmetricKey(argAlgorithm);
        }

        public byte[] GetSymmetricKey(string argAlgorithm, int argKeySize)
        {
            try
            {
                return encryptionUtils.GetSymmetricKey(argAlgorithm, argKeySize);
            }
            catch (Exception e)
            {
                // Any failure, such as an unsupported size, is reported as
                // NoSuchAlgorithmException.
                throw new NoSuchAlgorithmException(e.Message);
            }
        }

        public byte[] RestoreSymmetricKey(byte[] argDataBytes, string argAlgorithm)
        {
            // Returns the same array it was given; the algorithm is not consulted.
            return argDataBytes;
        }

        public byte[] Sign(byte[] argData, string argPin, int argSlot, string argAlgorithm)
        {
            // argSlot is ignored in favour of SlotNo.
            return encryptionUtils.Sign(argData, argPin, EbEncryptionUtilsWrapper.SlotNo, argAlgorithm);
        }

        public bool Verify(byte[] argDataBytes, byte[] argSignedBytes, string argAlgorithm, byte[] argSenderCert)
        {
            return encryptionUtils.Verify(argDataBytes, argSignedBytes, argAlgorithm, argSenderCert);
        }
        /// <summary>
        /// Walks down a chain of wrappers until one overrides this method, as EbEncryptionUtilsCRL
        /// does; if the wrapped object is not a wrapper, a plain Exception is thrown.
        /// </summary>
        public virtual bool VerifyCert(byte[] argCert)
        {
            if (encryptionUtils is EbEncryptionUtilsWrapper)
            {
                return ((EbEncryptionUtilsWrapper)encryptionUtils).VerifyCert(argCert);
            }
            else
            {
                throw new Exception();
            }
        }
        public bool VerifyCert(byte[] argCert, string argUrlPoint)
        {
            return encryptionUtils.VerifyCert(argCert, argUrlPoint);
        }

        public byte[] GetCertificate(string argPin, int argSlot)
        {
            // argSlot is ignored here as well.
            return encryptionUtils.GetCertificate(argPin, EbEncryptionUtilsWrapper.SlotNo);
        }

        public int GetVersion()
        {
            return encryptionUtils.GetVersion();
        }
    }
}

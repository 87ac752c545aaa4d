/*
 * Identity cipher: encrypting and decrypting both return a copy of the data, after rejecting any
 * non-empty key or IV.
 */
using System;
using System.Linq;

namespace PuttyVersion3ToOpenSSH
{
    class PpkCipherNone : IPpkCipher
    {
        public byte[] Decrypt(byte[] key, byte[] iv, byte[] data)
        {
            return CheckAndCopy(key, iv, data);
        }
        public byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            return CheckAndCopy(key, iv, data);
        }

        private byte[] CheckAndCopy(byte[] key, byte[] iv, byte[] data)
        {
            if (key.Length != 0 || iv.Length != 0)
            {
                throw new ArgumentException("Key and IV must be empty when no cipher is used");
            }
            // ToArray gives a new array, so the result never aliases the input.
            return data.ToArray();
        }
    }
}

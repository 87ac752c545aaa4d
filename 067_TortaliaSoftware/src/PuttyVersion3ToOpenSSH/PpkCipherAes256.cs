using System;
using System.Security.Cryptography;

namespace PuttyVersion3ToOpenSSH
{
    /// <summary>
    /// AES-256 without padding, as PuTTY key files use it for their private part ("aes256-cbc")
    /// </summary>
    class PpkCipherAes256 : IPpkCipher
    {
        private readonly CipherMode _mode;

        public PpkCipherAes256(string mode)
        {
            _mode = (CipherMode)Enum.Parse(typeof(CipherMode), mode, true);
        }

        public byte[] Decrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = Create(key, iv))
            using (var decryptor = aes.CreateDecryptor())
                return decryptor.TransformFinalBlock(data, 0, data.Length);
        }

        public byte[] Encrypt(byte[] key, byte[] iv, byte[] data)
        {
            using (var aes = Create(key, iv))
            using (var encryptor = aes.CreateEncryptor())
                return encryptor.TransformFinalBlock(data, 0, data.Length);
        }

        private Aes Create(byte[] key, byte[] iv)
        {
            var aes = Aes.Create();
            aes.KeySize = 256;
            aes.Mode = _mode;
            aes.Padding = PaddingMode.None;
            aes.Key = key;
            aes.IV = iv;
            return aes;
        }
    }
}

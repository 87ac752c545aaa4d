using System;

namespace PuttyVersion3ToOpenSSH
{
    /// <summary>
    /// A PuTTY key file's "Encryption" name with its block, key and IV lengths and a factory for the cipher
    /// </summary>
    class PpkCipherInfo
    {
        private readonly Func<IPpkCipher> _factory;

        public PpkCipherInfo(string name, int blockSize, int keyLength, int ivLength, Func<IPpkCipher> factory)
        {
            Name = name;
            BlockSize = blockSize;
            KeyLength = keyLength;
            IvLength = ivLength;
            _factory = factory;
        }

        public string Name { get; }
        public int BlockSize { get; }
        public int KeyLength { get; }
        public int IvLength { get; }

        public IPpkCipher Create()
        {
            return _factory();
        }
    }
}

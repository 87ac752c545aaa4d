using System.Security.Cryptography;

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Encryption provider
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// Data Encryption Algorithm
        /// </summary>
        DES,
        /// <summary>
        /// Rivest Cipher 2
        /// </summary>
        RC2,
        /// <summary>
        /// Advanced Encryption Standard (AES)
        /// </summary>
        Rijndael,
        /// <summary>
        /// Triple Data Encryption Algorithm
        /// </summary>
        TripleDES,
        /// <summary>
        /// Rivest Cipher 4
        /// </summary>
        RC4
    }
}

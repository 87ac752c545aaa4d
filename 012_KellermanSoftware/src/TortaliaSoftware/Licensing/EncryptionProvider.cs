using System.Security.Cryptography;

// ReSharper disable once CheckNamespace
namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Describes the encryption provider being used
    /// </summary>
    enum EncryptionProvider
    {
        /// <summary>
        /// A standard DES encryption provider
        /// </summary>
        // ReSharper disable once InconsistentNaming
        DES,
        /// <summary>
        /// A standard RC2 encryption provider
        /// </summary>
        RC2,
        /// <summary>
        /// A standard Rijndael encryption provider
        /// </summary>
        Rijndael,
        /// <summary>
        /// A standard TripleDES encryption provider
        /// </summary>
        TripleDES,
        /// <summary>
        /// A standard RC4 encryption provider
        /// </summary>
        RC4
    }
}

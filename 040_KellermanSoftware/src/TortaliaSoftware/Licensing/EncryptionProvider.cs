namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Symmetric algorithm choices; member order sets the underlying integer values, so reordering
    /// changes any stored numbers.
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// The DES algorithm.
        /// </summary>
        DES,
        /// <summary>
        /// The RC2 algorithm.
        /// </summary>
        RC2,
        /// <summary>
        /// The Rijndael algorithm.
        /// </summary>
        Rijndael,
        /// <summary>
        /// Triple DES encryption algorithm with 64 bits feedback.
        /// </summary>
        TripleDES,
        /// <summary>
        /// The RC4 algorithm.
        /// </summary>
        RC4
    }
}

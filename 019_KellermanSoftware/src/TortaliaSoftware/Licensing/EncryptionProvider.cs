namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// These are the most popular (non-public key) encryption providers
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// Data Encryption Standard
        /// </summary>
        DES,

        /// <summary>
        /// RC2
        /// </summary>
        RC2,

        /// <summary>
        /// Rijndael (now known as Advanced Encryption Standard or AES)
        /// </summary>
        Rijndael,

        /// <summary>
        /// TripleDES
        /// </summary>
        TripleDES,

        /// <summary>
        /// RC4
        /// </summary>
        RC4,
    }
}

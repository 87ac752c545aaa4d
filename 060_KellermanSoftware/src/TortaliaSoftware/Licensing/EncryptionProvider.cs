namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Cipher choices; the member order fixes their numeric values.
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// DES
        /// </summary>
        DES,
        /// <summary>
        /// RC2
        /// </summary>
        RC2,
        /// <summary>
        /// Rijndael
        /// </summary>
        Rijndael,
        /// <summary>
        /// TripleDES
        /// </summary>
        TripleDES,
        /// <summary>
        /// RC4
        /// </summary>
        RC4
    }
}

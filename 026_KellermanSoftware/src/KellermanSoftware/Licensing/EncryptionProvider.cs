namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Choose the encryption provider
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// Data encryption standard
        /// </summary>
        DES,

        /// <summary>
        /// RC2 encryption
        /// </summary>
        RC2,

        /// <summary>
        /// Rijndael encryption
        /// </summary>
        Rijndael,

        /// <summary>
        /// Triple Data encryption standard
        /// </summary>
        TripleDES,

        /// <summary>
        /// RC4 encryption
        /// </summary>
        RC4
    }
}

namespace KellermanSoftware.Licensing
{
    /// <summary>
    /// Encryption provider used to decrypt the data
    /// </summary>
    internal enum EncryptionProvider
    {
        /// <summary>
        /// Members are listed in a fixed order, so their numeric values depend on position.
        /// </summary>
        DES,
        RC2,
        Rijndael,
        TripleDES,
        RC4
    }
}

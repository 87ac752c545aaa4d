namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Data format to be used when writing to disk
    /// </summary>
    public enum EncodingFormat
    {
        /// <summary>
        /// No Compression and No Encryption
        /// </summary>
        Plain,

        /// <summary>
        /// Compress and Encrypt data
        /// </summary>
        EncryptedAndCompressed,

        /// <summary>
        /// Data is encrypted only
        /// </summary>
        Encrypted,

        /// <summary>
        /// Data is compressed only
        /// </summary>
        Compressed
    }
}

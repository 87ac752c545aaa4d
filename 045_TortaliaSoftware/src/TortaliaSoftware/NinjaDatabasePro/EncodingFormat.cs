namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This controls how data is encoded into the Ninja database. This can be used for security as well as space management.
    /// </summary>
    public enum EncodingFormat
    {
        /// <summary>
        /// Default encoding format
        /// </summary>
        Plain,

        /// <summary>
        /// The record is encrypted and highly compressed
        /// </summary>
        EncryptedAndCompressed,

        /// <summary>
        /// The record is encrypted
        /// </summary>
        Encrypted,

        /// <summary>
        /// The record is compressed
        /// </summary>
        Compressed,
    }
}

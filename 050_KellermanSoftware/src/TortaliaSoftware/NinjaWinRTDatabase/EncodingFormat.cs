namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    ///     How the data is written to storage
    /// </summary>
    public enum EncodingFormat
    {
        /// <summary>
        /// Selects whether stored bytes are encrypted, compressed, both or neither.
        /// </summary>
        Plain = 0,
        EncryptedAndCompressed = 1,
        Encrypted = 2,
        Compressed = 3
    }
}

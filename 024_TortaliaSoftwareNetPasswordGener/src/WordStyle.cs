namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// The kind of words a generated password is built from
    /// </summary>
    public enum WordStyle
    {
        /// <summary>
        /// Words from PasswordConfig.Words
        /// </summary>
        PopularWords,

        /// <summary>
        /// Made up words that can be pronounced
        /// </summary>
        ReadableNonsense,

        /// <summary>
        /// Random letters
        /// </summary>
        Unreadable
    }
}

namespace TortaliaSoftware.NetPasswordGenerator
{
    /// <summary>
    /// Where numbers or special characters go in a generated password
    /// </summary>
    public enum Position
    {
        /// <summary>
        /// Before the first word
        /// </summary>
        Left,

        /// <summary>
        /// Between words
        /// </summary>
        Center,

        /// <summary>
        /// At the end of the password
        /// </summary>
        Right,

        /// <summary>
        /// Anywhere
        /// </summary>
        Random
    }
}

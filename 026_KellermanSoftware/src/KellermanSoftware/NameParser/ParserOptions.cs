namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Determine how the input will be parsed
    /// </summary>
    public enum NameOrder
    {
        /// <summary>
        /// Input is FirstName LastName
        /// </summary>
        FirstLast,

        /// <summary>
        /// Input is LastName FirstName
        /// </summary>
        LastFirst,

        /// <summary>
        /// Have the parser determine the result
        /// </summary>
        AutoDetect
    }

    /// <summary>
    /// Used in the Rank Logic class
    /// </summary>
    internal struct RankResult
    {
        /// <summary>
        /// Gives the matched rank text and whether it appeared at the start.
        /// </summary>
        public bool StartsWith;
        public string Rank;
    }


}

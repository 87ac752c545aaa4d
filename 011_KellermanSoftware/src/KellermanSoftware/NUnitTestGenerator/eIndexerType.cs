namespace KellermanSoftware.NUnitTestGenerator
{
    /// <summary>
    /// The kind of indexer a property has
    /// </summary>
    public enum eIndexerType
    {
        /// <summary>
        /// No indexer
        /// </summary>
        None = 0,

        /// <summary>
        /// Indexed by an integer
        /// </summary>
        Integer = 1,

        /// <summary>
        /// Indexed by a string
        /// </summary>
        String = 2
    }
}

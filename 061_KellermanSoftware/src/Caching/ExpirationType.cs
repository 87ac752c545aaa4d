namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Controls how cache items expire or become stale
    /// </summary>
    public enum ExpirationType
    {
        /// <summary>
        /// Cache items will expire based on hard coded dates or minutes from a dateTime (datetime is default)
        /// </summary>
        Absolute = 0,
        /// <summary>
        /// Automatically expires the cache item on an interval (minutes is the default time) - 
        /// as long as the cache item is referenced it will not expire (only unreferenced items will expire)
        /// </summary>
        Sliding = 1,
        /// <summary>
        /// Cache items will expire when the version of the assembly changes
        /// </summary>
        AssemblyVersion = 2,
        /// <summary>
        /// Cache items will never expire unless they are the first objects scavenged for memory
        /// </summary>
        Never = 3
    }
}

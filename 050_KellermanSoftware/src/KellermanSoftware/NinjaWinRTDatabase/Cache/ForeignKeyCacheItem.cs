namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Cache for foreign keys
    /// </summary>
    internal sealed class ForeignKeyCacheItem
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="key">The foreign key</param>
        /// <param name="indexOffset">The index offset</param>
        public ForeignKeyCacheItem(ForeignKey key, long indexOffset)
        {
            // Stored as given; the key is fixed after construction while the offset can be moved
            // later through its setter.
            this.Key = key;
            // Offset of the value in the file, so the value can be found without searching.
            this.IndexOffset = indexOffset;
        }

        /// <summary>
        /// Gets foreign key 
        /// </summary>
        public ForeignKey Key { get; private set; }

        /// <summary>
        /// Gets or sets the index offset of the value in the file
        /// </summary>
        public long IndexOffset { get; set; }
    }

}

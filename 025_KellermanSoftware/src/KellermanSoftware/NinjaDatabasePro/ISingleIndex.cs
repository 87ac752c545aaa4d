namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An index on one named property of a class, with one value per primary key.
    /// </summary>
    public interface ISingleIndex : IIndex
    {
        /// <summary>
        /// The name of the index property being indexed
        /// </summary>
        string PropertyName { get; set; }

        /// <summary>
        /// Add a new value. This method can be used as an optimized way to add a collection of many values
        /// because it doesn't automatically sort the index each time. When you are finished, make a call to SortIndex()
        /// </summary>
        void Insert(long primaryKey, object indexValue);

        /// <summary>
        /// Update a value in the system
        /// </summary>
        void Update(long primaryKey, object indexValue);
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System.Collections.Generic;

    /// <summary>
    /// An index over several properties, where each key gets a list of values given in the order of
    /// Properties.
    /// </summary>
    public interface ICompositeIndex : IIndex
    {
        /// <summary>
        /// The collection of properties this index will track
        /// </summary>
        List<string> Properties { get; set; }

        /// <summary>
        /// Add a new value. This method can be used as an optimized way to add a collection of many values
        /// because it doesn't automatically sort the index each time. When you are finished, make a call to SortIndex()
        /// </summary>
        void Insert(long primaryKey, List<object> indexValues);

        /// <summary>
        /// Update a value in the system
        /// </summary>
        void Update(long primaryKey, List<object> indexValues);
    }
}

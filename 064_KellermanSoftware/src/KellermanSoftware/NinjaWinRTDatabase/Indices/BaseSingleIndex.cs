using System;
using System.Collections.Generic;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Base class for a database index on a single TIndex
    /// </summary>
    public abstract class BaseSingleIndex<T, TIndex> : BaseIndex, ISingleIndex where T : class, new()
    {
        /// <summary>
        /// Single indexes key on one property, whose values are typed as TIndex.
        /// </summary>
        protected BaseSingleIndex() { }

        #region Public Methods
        /// <summary>
        /// Inserts a new primary key and index into the index
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="indexValue">The value to add to the index</param>
        public abstract void Insert(long primaryKey, Object indexValue);

        /// <summary>
        /// Updates an existing index to a new value
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="indexValue">The new value to insert into the index</param>
        public abstract void Update(long primaryKey, Object indexValue);

        /// <summary>
        /// Run a full query on this index
        /// </summary>
        /// <returns>The list of index records</returns>
        public abstract List<SingleIndexRecord<T, TIndex>> Query();

        /// <summary>
        /// Queries records that match the index exactly
        /// </summary>
        /// <param name="indexValue">The values to find in the index</param>
        /// <returns>A list of objects that match the index values</returns>
        public abstract List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue);
        #endregion

        #region Members
        /// <summary>
        /// The name of the properties represented in the index
        /// </summary>
        public string PropertyName { get; set; }

        /// <summary>
        /// Gets a dictionary of primary keys and serialized indices (used for lazy loading)
        /// </summary>
        public abstract Dictionary<long, TIndex> SerializedDictionary { get; set; }
        #endregion
    }
}

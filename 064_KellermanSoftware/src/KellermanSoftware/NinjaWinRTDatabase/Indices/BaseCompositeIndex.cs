using System;
using System.Collections.Generic;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Base class for a database index on multiple values
    /// </summary>
    public abstract class BaseCompositeIndex<T> : BaseIndex, ICompositeIndex where T : class, new()
    {
        /// <summary>
        /// Composite indexes key on several property values at once, passed together as one ordered
        /// list.
        /// </summary>
        protected BaseCompositeIndex() { }

        #region Public Methods
        /// <summary>
        /// Inserts a new primary key and index (or indices) into the index
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="indexValues">A list of values to add to the index</param>
        public abstract void Insert(long primaryKey, List<Object> indexValues);

        /// <summary>
        /// Updates an existing index to a new value(s)
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="indexValues">The new values to insert into the index</param>
        public abstract void Update(long primaryKey, List<Object> indexValues);

        /// <summary>
        /// Run a full query on this index
        /// </summary>
        /// <returns>The list of index records</returns>
        public abstract List<CompositeIndexRecord<T>> Query();

        /// <summary>
        /// Queries records that match the index exactly
        /// </summary>
        /// <param name="indexValues">The values to find in the index</param>
        /// <returns>A list of objects that match the index values</returns>
        public abstract List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<Object> indexValues);

        #endregion

        #region Members
        /// <summary>
        /// Gets the called properties
        /// </summary>
        public List<string> Properties { get; set; }

        /// <summary>
        /// Gets a dictionary of primary keys and serialized indices
        /// </summary>
        public abstract Dictionary<long, string> SerializedDictionary { get; set; }
        #endregion
    }


}

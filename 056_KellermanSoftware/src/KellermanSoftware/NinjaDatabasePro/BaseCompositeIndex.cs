using System;
using System.Collections.Generic;
namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A composite index base
    /// </summary>
    public abstract class BaseCompositeIndex<T> : ICompositeIndex where T : class, new()
    {
        /// <summary>
        /// Initializes a new instance as a unique index that needs sorting
        /// </summary>
        protected BaseCompositeIndex()
        {
            // Every index starts as unique; a non-unique index has to change Style before any
            // insert, because inserts check uniqueness against Style.
            Style = IndexStyle.Unique;
            // Starting with NeedsSorted set makes the first user of the index sort it before
            // relying on its order.
            NeedsSorted = true;
            // A new index starts clean. Only changes made through the derived index mark it dirty.
            IsDirty = false;
        }

        /// <summary>
        /// Gets or sets the name of the index
        /// </summary>
        /// <value>The name of the index.</value>
        public virtual string IndexName { get; set; }
        /// <summary>
        /// Gets or sets the name of the class
        /// </summary>
        /// <value>The name of the class.</value>
        public virtual string ClassName { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance is dirty.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance is dirty; otherwise, <c>false</c>.
        /// </value>
        public virtual bool IsDirty { get; set; }
        /// <summary>
        /// Gets or sets a value indicating whether this instance needs sorted.
        /// </summary>
        /// <value>
        /// 	<c>true</c> if this instance needs sorted; otherwise, <c>false</c>.
        /// </value>
        public virtual bool NeedsSorted { get; set; }
        /// <summary>
        /// Gets or sets the style of the index
        /// </summary>
        /// <value>The style.</value>
        public virtual IndexStyle Style { get; set; }
        /// <summary>
        /// Get or sets the serialized dictionary
        /// </summary>
        /// <value>The serialized dictionary.</value>
        public abstract Dictionary<Int64, string> SerializedDictionary { get; set; }
        /// <summary>
        /// Clears this instance lazy loaded values.
        /// </summary>
        public abstract void ClearLazyLoadedValues();
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public abstract void Clear();
        /// <summary>
        /// Does an insert of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The indexValues as a <see cref="List&lt;object&gt;"/></param>
        public abstract void Insert(Int64 primaryKey, List<object> indexValues);
        /// <summary>
        /// Does an update of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The indexValues as a <see cref="List&lt;object&gt;"/></param>
        public abstract void Update(Int64 primaryKey, List<object> indexValues);
        /// <summary>
        /// Does a delete of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        public abstract void Delete(Int64 primaryKey);
        /// <summary>
        /// Gets the primary keys from the index
        /// </summary>
        /// <param name="indexValue">The index value.</param>
        /// <returns></returns>
        public abstract List<Int64> GetPrimaryKeys(object indexValue);
        /// <summary>
        /// Gets all primary keys descending from the index
        /// </summary>
        /// <returns></returns>
        public abstract List<Int64> GetAllPrimaryKeysDescending();
        /// <summary>
        /// Gets all primary keys ascending from the index
        /// </summary>
        /// <returns></returns>
        public abstract List<Int64> GetAllPrimaryKeys();
        /// <summary>
        /// Sorts the index
        /// </summary>
        public abstract void SortIndex();
        /// <summary>
        /// Gets the properties/fields used by the index
        /// </summary>
        /// <value>The properties.</value>
        public List<string> Properties { get; set; }
        /// <summary>
        /// Queries the index using Linq
        /// </summary>
        /// <returns></returns>
        public abstract List<CompositeIndexRecord<T>> Query();
        /// <summary>
        /// Gets the index record exact match.
        /// </summary>
        /// <param name="indexValues">The index values.</param>
        /// <returns></returns>
        public abstract List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues);
        /// <summary>
        /// Gets the ninja database pro instance that created the index
        /// </summary>
        /// <value>The database reference.</value>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference { get; set; }
    }
}

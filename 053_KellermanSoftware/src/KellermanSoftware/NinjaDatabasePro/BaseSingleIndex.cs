using System.Collections.Generic;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// The base class for single indexing.  To create your custom implementation, implement these functions
    /// with your own logic.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TIndex"></typeparam>
    public abstract class BaseSingleIndex<T,TIndex> : ISingleIndex where T : class, new()
    {
        #region  >>> Variables
        /// <summary>
        /// Backing fields for the virtual properties; PropertyName is not virtual.
        /// </summary>
        private bool _isDirty;      
        /// <summary>
        /// Set when entries must be reordered before ordered reads.
        /// </summary>
        private bool _needsSorted;
        /// <summary>
        /// Uniqueness style; the constructor defaults it to unique.
        /// </summary>
        private IndexStyle _style;
        private string _indexName;
        private string _className;        
        /// <summary>
        /// Name of the single indexed property on T.
        /// </summary>
        private string _propertyName;

        #endregion

        #region >>> Properties
        /// <summary>
        /// The index name in friendly form
        /// </summary>
        public virtual string IndexName
        {
            // Friendly name used in messages such as the unique violation text.
            get { return _indexName; }
            set { _indexName = value; }
        }

        /// <summary>
        /// The class name in friendly form
        /// </summary>
        public virtual string ClassName
        {
            // Friendly name of the owning class, also used in violation messages.
            get { return _className; }
            set { _className = value; }
        }

        /// <summary>
        /// The property name of the index in friendly form
        /// </summary>
        public string PropertyName
        {
            // Not virtual, unlike the other properties, so derived classes cannot override it.
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        /// <summary>
        /// Marks the index as dirty if it has been updated.
        /// </summary>
        public virtual bool IsDirty
        {
            // Set when the index has changed since it was last persisted.
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Returns true if the index needs sorted.
        /// </summary>
        public virtual bool NeedsSorted
        {
            // Set when entries must be reordered before ordered reads.
            get { return _needsSorted; }
            set { _needsSorted = value; }
        }

        /// <summary>
        /// The index style.
        /// </summary>
        public virtual IndexStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        ///  Gets or sets the NinjaDatabasePro reference this object belongs on
        /// </summary>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference { get; set; }


        #endregion

        /// <summary>
        /// Constructor
        /// </summary>
        protected BaseSingleIndex()
        {
            // New indexes default to unique; derived constructors run after this and can change
            // it.
            Style = IndexStyle.Unique;
            // Starts true so the first ordered read sorts the index, even when it is empty.
            NeedsSorted = true;
            // A freshly built index has nothing to save until entries are added.
            IsDirty = false;
        }

        #region >>> Abstract methods
        /// <summary>
        ///  Clears lazy loaded values so the values in memory are freed up
        /// </summary>
        public abstract void ClearLazyLoadedValues();
        #endregion

        #region >>> Virtual Methods

        /// <summary>
        ///  Clears the contents of the single index
        /// </summary> 
        public abstract void Clear();

        /// <summary>
        /// Inserts a key / value pair into the index 
        /// </summary>
        public abstract void Insert(long primaryKey, object indexValue);

        /// <summary>
        /// Updates a value in the index 
        /// </summary>
        public abstract void Update(long primaryKey, object indexValue);
      
        /// <summary>
        /// Deletes a value from the index 
        /// </summary>
        public abstract void Delete(long primaryKey);


        /// <summary>
        /// Gets the primary key for a specified index (or indexes if using
        /// duplicates)
        /// </summary>
        public abstract List<long> GetPrimaryKeys(object indexValue);


        /// <summary>
        /// Returns all primary keys in an index ordered descending by index
        /// </summary>       
        /// <returns>Primary keys</returns>
        public abstract List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Returns all primary keys in an index ordered by index
        /// </summary>        
        /// <returns>Primary keys</returns>
        public abstract List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sorts the index
        /// </summary>
        public abstract void SortIndex();

        /// <summary>
        /// Returns a list of index records, sorted by the index, that match the query
        /// </summary>
        public abstract List<SingleIndexRecord<T, TIndex>> Query();


        /// <summary>
        /// Returns records whose index matches exactly the object
        /// </summary>
        public abstract List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue);

        /// <summary>
        /// The dictionary that actually contains the index
        /// </summary>
        public abstract Dictionary<long, TIndex> SerializedDictionary { get; set; }

        #endregion
    }
}

using System.Collections.Generic;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// The base class for composite indexing.  To create your custom implementation, implement these functions
    /// with your own logic.
    /// </summary>    
    public abstract class BaseCompositeIndex<T> : ICompositeIndex where T : class, new()
    {
        #region  >>> Variables
        /// <summary>
        /// Backing fields for the virtual properties, so derived indexes can override the
        /// accessors.
        /// </summary>
        private string _indexName;
        private string _className;
        /// <summary>
        /// Set when the index has changed since it was last persisted.
        /// </summary>
        private bool _isDirty;        
        /// <summary>
        /// Set when entries must be reordered before ordered reads.
        /// </summary>
        private bool _needsSorted;        
        private IndexStyle _style;
        #endregion

        #region >>> Properties
        /// <summary>
        /// The friendly index name
        /// </summary>
        public virtual string IndexName
        {
            get { return _indexName; }
            set { _indexName = value; }
        }

        /// <summary>
        /// The friendly class name
        /// </summary>
        public virtual string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        /// <summary>
        /// Marks the index as dirty if it has been updated.
        /// </summary>
        public virtual bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Returns true if the index needs sorted.
        /// </summary>
        public virtual bool NeedsSorted
        {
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
        /// Contains the properties of the index
        /// </summary>
        public List<string> Properties { get; set; }

        /// <summary>
        ///  Gets or sets the NinjaDatabasePro reference this object belongs on
        /// </summary>        
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference { get; set; }
        #endregion

        #region >>> Constructor
        /// <summary>
        /// Initialize the index
        /// </summary>
        protected BaseCompositeIndex()
        {
            // New indexes default to unique, unsorted and clean; derived constructors run after
            // this and can change any of them.
            Style = IndexStyle.Unique;
            // Starts true so the first ordered read sorts the index, even when it is empty.
            NeedsSorted = true;
            // A freshly built index has nothing to save until entries are added.
            IsDirty = false;            
        }
        #endregion

        #region >>> Abstract Methods
        /// <summary>
        ///  Clears lazy loaded values so the values in memory are freed up
        /// </summary>
        public abstract void ClearLazyLoadedValues();
        #endregion

        #region >>> Virtual Methods

        /// <summary>
        ///  Clears the contents of the index
        /// </summary> 
        public abstract void Clear();

        /// <summary>
        /// Inserts a key / value pair into the index 
        /// </summary>
        public abstract void Insert(long primaryKey, List<object> indexValues);

        /// <summary>
        /// Updates a value in the index 
        /// </summary>
        public abstract void Update(long primaryKey, List<object> indexValues);

        /// <summary>
        /// Deletes a value from the index 
        /// </summary>
        public abstract void Delete(long primaryKey);

        /// <summary>
        /// Gets the primary key for an index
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
        public abstract List<CompositeIndexRecord<T>> Query();

        /// <summary>
        /// Returns records whose index matches exactly the object
        /// </summary>
        public abstract List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues);

        /// <summary>
        /// The dictionary that actually contains the index
        /// </summary>
        public abstract Dictionary<long, string> SerializedDictionary { get; set; }

        #endregion
    }
}

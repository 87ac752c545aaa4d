using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// This class is used by ASE, but can also be used as your own implementation of an index
    /// </summary>
    /// <typeparam name="T">The class the index belongs to</typeparam>
    /// <typeparam name="TIndex">The type of value in the index</typeparam>
    public abstract class BaseSingleIndex<T, TIndex> : ISingleIndex, IIndex
         where T : class, new()
    {
        #region Data Members

        /// <summary>
        /// These fields back the virtual properties below, which subclasses can override.
        /// </summary>
        private string _indexName;
        private string _className;
        private string _propertyName;
        private bool _isDirty;
        private bool _needsSorted;
        private IndexStyle _style;
        #endregion

        /// <summary>
        /// A dictionary that contains the primary key and the indexed value
        /// </summary>
        public abstract Dictionary<long, TIndex> SerializedDictionary { get; set; }
        
        #region Constructors
        /// <summary>
        /// Empty base constructor
        /// </summary>
        protected BaseSingleIndex()
        {
            // By default a new index is unique, marked as needing a sort, and clean, since nothing
            // has been stored yet.
            Style = IndexStyle.Unique;
            NeedsSorted = true;
            IsDirty = false;
        }
        #endregion Constructors

        #region Methods
        /// <summary>
        /// Some indexes will need to clear lazy loaded values after certain operations 
        /// </summary>
        public abstract void ClearLazyLoadedValues();

        /// <summary>
        /// Clears all values from an index
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Inserts a primary key and indexed type into an index
        /// </summary>
        public abstract void Insert(long primaryKey, object indexValue);
        
        /// <summary>
        /// Updates a value in an index
        /// </summary>
        public abstract void Update(long primaryKey, object indexValue);

        /// <summary>
        /// Deletes a value from an index
        /// </summary>
        public abstract void Delete(long primaryKey);
 
        /// <summary>
        /// Gets the Primary Key from the index by it's value
        /// </summary>
        public abstract List<long> GetPrimaryKeys(object indexValue);

        /// <summary>
        /// Returns all of the primary keys in descending index order
        /// </summary>
        public abstract List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Returns all of the primary keys
        /// </summary>
        public abstract List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sorts the index
        /// </summary>
        public abstract void SortIndex();


        /// <summary>
        /// The queryable to return data
        /// </summary>
        public abstract List<SingleIndexRecord<T, TIndex>> Query();

        /// <summary>
        /// Gets all the index records in the index that have this value
        /// </summary>
        /// <param name="indexValue">The index value</param>
        /// <returns>IndexRecord</returns>
        public abstract List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue);
        #endregion Methods

        #region Properties

        /// <summary>
        /// A friendly name for the index.  Can be the property name or custom.
        /// </summary>
        public virtual string IndexName
        {
            // This is null until it is set; the constructor gives it no value.
            get { return _indexName; }
            set { _indexName = value; }
        }

        /// <summary>
        /// The class name this index belongs to
        /// </summary>
        public virtual string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        /// <summary>
        /// The property it's indexing
        /// </summary>
        public string PropertyName
        {
            get { return _propertyName; }
            set { _propertyName = value; }
        }

        /// <summary>
        /// Is the index different from the current version in the file system?
        /// </summary>
        public virtual bool IsDirty
        {
            // The dirty flag is set and cleared only by callers; nothing in this class changes it
            // after the constructor.
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Is the index sorted or not?
        /// </summary>
        public virtual bool NeedsSorted
        {
            // The flag starts true, so a new index is treated as unsorted until this is set to
            // false.
            get { return _needsSorted; }
            set { _needsSorted = value; }
        }

        /// <summary>
        /// Unique or non unique index
        /// </summary>
        public virtual IndexStyle Style
        {
            // The default is Unique, set in the constructor.
            get { return _style; }
            set { _style = value; }
        }

        /// <summary>
        /// Reference to the database
        /// </summary>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference { get; set; }

        #endregion Properties
    }
}

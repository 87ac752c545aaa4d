using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.IO.IsolatedStorage;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Track the indexes for a given table inside the database
    /// </summary>
    public class TableIndex
    {
        private long _id;

        internal static char[] separatorChars;

        // The key is marked, since the names of the Id convention are hidden strings here.
        [PrimaryKey]
        public long Id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        [IgnoreColumn]
        public bool IsDirty
        {
            // A table counts as dirty when at least one of its indexes has unsaved changes. With
            // no indexes it is never dirty.
            get { return Indexes.Any(t => t.IsDirty); }
            set
            {
                // Setting the flag pushes the same value to every index, so assigning false after
                // a save clears them all at once.
                foreach (IIndex index in Indexes)
                {
                    index.IsDirty = value;
                }
            }
        }

        public List<IIndex> Indexes = new List<IIndex>();
    }




    /// <summary>
    /// This is the base class for all composite indexes
    /// </summary>
    /// <typeparam name="T">Generic</typeparam>
    public abstract class BaseCompositeIndex<T> : ICompositeIndex where T : class, new()
    {
        #region Fields

        private string _indexName;

        //Put this here so we don't have to keep doing the reflection thing to get the classname
        private string _className;

        private bool _isDirty;

        //When the index is cleared the data is guaranteed to be sorted so this is false
        private bool _needsSorted;

        private IndexStyle _style;

        //The NinjaDbPro database
        private NinjaDbPro _databaseReference;

        //this holds the names of the properties in the composite column
        private List<string> _properties;
        #endregion


        public abstract Dictionary<long, string> SerializedDictionary { get; set; }

        public abstract void ClearLazyLoadedValues();
        public abstract void Clear();
        public abstract void Insert(long primaryKey, List<object> indexValues);
        public abstract void Update(long primaryKey, List<object> indexValues);
        public abstract void Delete(long primaryKey);
        public abstract List<long> GetPrimaryKeys(object indexValue);
        public abstract List<long> GetAllPrimaryKeysDescending();
        public abstract List<long> GetAllPrimaryKeys();
        public abstract void SortIndex();
        public abstract List<CompositeIndexRecord<T>> Query();

        /// <summary>
        /// Returns an exact match to the index based on a list of values
        /// </summary>
        /// <param name="indexValues">A list of values</param>
        /// <returns>A list of index records that match the query</returns>
        public abstract List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues);

        /// <summary>
        /// Default unique by default
        /// </summary>
        protected BaseCompositeIndex()
        {
            // New indexes reject duplicate values until Style is changed. They start out needing a
            // sort and with nothing to save.
            Style = IndexStyle.Unique;
            NeedsSorted = true;
            IsDirty = false;
        }


        #region Public Properties

        /// <summary>
        /// The name of the property used for the database index (table will have an index file by this name)
        /// </summary>
        public virtual string IndexName
        {
            get
            {
                return _indexName;
            }
            set
            {
                _indexName = value;
            }
        }

        /// <summary>
        /// The name of the class
        /// Used when the unique index is violated and an error message reporting the className and column name
        /// </summary>
        public virtual string ClassName
        {
            get
            {
                return _className;
            }
            set
            {
                _className = value;
            }
        }

        /// <summary>
        /// Does this index have unsaved changes?
        /// </summary>
        public virtual bool IsDirty
        {
            get
            {
                return _isDirty;
            }
            set
            {
                _isDirty = value;
            }
        }

        /// <summary>
        /// We need to sort this index?
        /// </summary>
        public virtual bool NeedsSorted
        {
            get
            {
                return _needsSorted;
            }
            set
            {
                _needsSorted = value;
            }
        }

        /// <summary>
        /// Is this a unique index?
        /// </summary>
        public virtual IndexStyle Style
        {
            get
            {
                return _style;
            }
            set
            {
                _style = value;
            }
        }

        /// <summary>
        /// Each index has a reference back to the database
        /// </summary>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference
        {
            get
            {
                return _databaseReference;
            }
            set
            {
                _databaseReference = value;
            }
        }

        /// <summary>
        /// This is a list of the property names used in this index
        /// </summary>
        public List<string> Properties
        {
            get
            {
                return _properties;
            }
            set
            {
                _properties = value;
            }
        }
        #endregion
    }



    /// <summary>
    /// A generic composite index keeping a primary key pointer to the serialized index values
    /// </summary>
    /// <typeparam name="T">The object we are caching</typeparam>
    public class SterlingCompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        #region Properties

        /// <summary>
        /// A list of index records
        /// </summary>
        protected List<CompositeIndexRecord<T>> Records = new List<CompositeIndexRecord<T>>();
        #endregion

        #region Public Methods

        /// <summary>
        /// Serialize the entire index into a dictionary and serialize in one clunk
        /// </summary>
        public override Dictionary<long, string> SerializedDictionary
        {
            set
            {
                // Loading replaces all records and keeps the dictionary's order. NeedsSorted and
                // IsDirty are left as they were.
                Records = new List<CompositeIndexRecord<T>>(value.Count);
                foreach (var rec in value.Select(s => new CompositeIndexRecord<T>(this, s.Key, s.Value)))
                {
                    Records.Add(rec);
                }
            }
            get
            {
                // Primary keys become the dictionary keys. Two records with the same primary key
                // make ToDictionary throw.
                return Records.ToDictionary(s => s.PrimaryKey, s => s.GetIndexText());
            }
        }



        /// <summary>
        /// GC the lazy loading entries
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            // Dropping the cached values frees memory. Each record keeps its serialized text, so
            // nothing is lost.
            foreach (CompositeIndexRecord<T> ri in Records)
            {
                ri.LazyValue = null;
            }
        }

        /// <summary>
        /// Clear the index and reset the IsDirty flag to true
        /// </summary>
        public override void Clear()
        {
            // An emptied index must still be saved so the stored copy is emptied too. It needs no
            // sort because an empty list is already in order.
            IsDirty = true;
            NeedsSorted = false;
            Records.Clear();
        }

        /// <summary>
        /// Delete from the index with the primary key
        /// </summary>
        /// <param name="primaryKey">The primary key index to delete</param>
        public override void Delete(long primaryKey)
        {
            //for composite indexes this is linear time
            CompositeIndexRecord<T> td = Records.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            // An unknown primary key leaves the index untouched and not dirty. Only the first
            // record with that key is removed. Removing one record keeps the rest in order, so
            // NeedsSorted is left alone.
            if (td is CompositeIndexRecord<T>)
            {
                Records.Remove(td);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Gets the primary keys for an indexValue
        /// </summary>
        /// <param name="indexValue">The indexValue to search</param>
        /// <returns>A list of primary keys</returns>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            // The lookup value is turned into a string, because records are matched on their
            // serialized index text through Common.Compare.
            string indexValueString = (string)Common.ChangeType(indexValue, typeof(object), typeof(string));
            // A match can return several keys, because non-unique indexes allow repeats. If
            // nothing matches, the result is an empty list.
            return Records.Where(x => Common.Compare(x.GetIndexText(), indexValueString)).Select(x => x.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // The order comes from the serialized text, not the original typed values, so numbers
            // are compared as strings.
            return Records.OrderByDescending(x => x.GetIndexText()).Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Return all primary keys in the index
        /// </summary>
        /// <returns>A list of primary keys</returns>
        public override List<long> GetAllPrimaryKeys()
        {
            return Records.Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Perform a sort on the index
        /// </summary>
        public override void SortIndex()
        {
            // Sorting builds a new list, so lists Query returned earlier keep the old order.
            // NeedsSorted is not reset here.
            Records = Records.OrderBy(x => x.GetIndexText()).ToList();
        }

        /// <summary>
        /// Returns all index records
        /// </summary>
        /// <returns>A list of index records that match the query</returns>
        public override List<CompositeIndexRecord<T>> Query()
        {
            // This is the live list, not a copy, so a caller that changes it changes the index.
            return Records;
        }

        /// <summary>
        /// Returns an exact match to the index based on a list of values
        /// </summary>
        /// <param name="indexValues">A list of values</param>
        /// <returns>A list of index records that match the query</returns>
        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            // The values must be serialized the same way Insert and Update do it, or exact matches
            // will never hit.
            string value = ObjectArrayStringSerializer.Serialize(indexValues);
            return Records.Where(x => Common.Compare(x.GetIndexText(), value)).ToList();
        }

        /// <summary>
        /// Inserts into a collection
        /// </summary>
        /// <param name="primaryKey">The primary key index to cache</param>
        /// <param name="indexValues">The index values to store</param>
        public override void Insert(long primaryKey, List<object> indexValues)
        {
            // The values are serialized once and reused for both the uniqueness check and the
            // stored record.
            string value = ObjectArrayStringSerializer.Serialize(indexValues);

            //Only valid for unique composite indexes
            if (Style == IndexStyle.Unique)
            {
                // Uniqueness compares serialized text with plain string equality. This is a linear
                // scan, so each insert costs O(n).
                if (Records.Any(x => x.GetIndexText() == value))
                {
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
                }
            }

            // Passing the already-serialized string avoids converting the values a second time.
            Insert(primaryKey, value);
        }


        /// <summary>
        /// Direct insert to avoid double serializing the entire set of index values
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="indexValue">The serialized string of values</param>
        private void Insert(long primaryKey, string indexValue)
        {
            // Any insert marks the index as changed, and the new record goes at the end, so the
            // order is no longer known.
            IsDirty = true;
            NeedsSorted = true;
            // Records hold a reference back to this index.
            CompositeIndexRecord<T> ri = new CompositeIndexRecord<T>(this, primaryKey, indexValue);
            Records.Add(ri);
        }

        /// <summary>
        /// Update an index position (must be cached)
        /// If the entry does not exist then a new entry is created
        /// </summary>
        /// <param name="primaryKey">The primary key index to update</param>
        /// <param name="indexValues">The index values to store</param>
        public override void Update(long primaryKey, List<object> indexValues)
        {
            //Serialize the values once and re-use
            string value = ObjectArrayStringSerializer.Serialize(indexValues);

            //Get the index value for the primary key
            CompositeIndexRecord<T> findIndex = Records.FirstOrDefault(t => t.PrimaryKey == primaryKey);

            //Does this index already exist?
            if (findIndex == null)
            {
                //No.  Insert a new index based on this data
                findIndex = new CompositeIndexRecord<T>(this, primaryKey, value);
                // An update for an unknown key behaves like an insert, but no uniqueness check is
                // made.
                Records.Add(findIndex);
                IsDirty = true;
                NeedsSorted = true;
                return;
            }

            //Only update the property if it has changed!
            if (findIndex.GetIndexText() != value)
            {
                // Only real text changes mark the index as dirty and unsorted. The cached value is
                // then cleared because it no longer matches the text.
                IsDirty = true;
                NeedsSorted = true;

                findIndex.SetIndexText(value);
                findIndex.LazyValue = null;
            }
        }

        #endregion
    }



    /// <summary>
    /// Base class for the storage logic
    /// </summary>
    public abstract class BaseStorageLogic
    {
        internal IsolatedStorageFile isolatedStorage;

        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            // The buffer is 32 KB and is reused on each pass. Copying runs from the input's
            // current position until Read returns 0.
            byte[] buffer = new byte[32768];
            int read;

            // A short read is still copied. Only a count of 0 ends the loop.
            while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, read);
            }
        }

        internal sealed class TypeMetadata
        {
            internal Type recordType;
            internal List<Field> fields;
            internal List<string> fieldNames;
        }
    }


    /// <summary>
    /// Storage logic that keeps everything in memory
    /// </summary>
    public class MemoryDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        internal static char[] pathSeparators;

        /// <summary>
        /// The in-memory store keeps no files or directories. These members do nothing and report
        /// that nothing exists.
        /// </summary>
        public void DeleteFile(string file)
        {
        }

        public bool DirectoryExists(string path)
        {
            return false;
        }

        public bool FileExists(string path)
        {
            return false;
        }

        public void CreateDirectory(string path)
        {
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            // Each call gets a new memory stream, so data does not carry over from one call to the
            // next through this factory.
            return new MemoryStorageStream(path, fileMode, fileAccess);
        }

        public void CopyDirectory(string sourceDir, string destDir)
        {
        }

        public void DeleteDirectory(string dir)
        {
        }

        public void Dispose()
        {

        }
    }
}

using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// A composite index that stores serialized lists of index values
    /// </summary>
    public class CompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        #region Protected Fields

        /// <summary>
        /// Index records keyed by their serialized index values, used by unique indices
        /// </summary>
        protected Dictionary<string, CompositeIndexRecord<T>> _uniqueItems = new Dictionary<string, CompositeIndexRecord<T>>();

        /// <summary>
        /// All index records
        /// </summary>
        protected List<CompositeIndexRecord<T>> _nonUniqueItems = new List<CompositeIndexRecord<T>>();

        #endregion

        #region Constructors

        /// <summary>
        /// Create the composite index
        /// </summary>
        public CompositeIndex()
            : base()
        {

        }

        #endregion

        #region Public Properties

        /// <summary>
        /// The serialized dictionary used to store the index in the database
        /// </summary>
        public override Dictionary<long, string> SerializedDictionary
        {
            get
            {
                // ToDictionary throws if two records in the list share a primary key.
                return _nonUniqueItems.ToDictionary(x => x.PrimaryKey, x => x.GetIndexString());
            }
            set
            {
                _nonUniqueItems.Clear();

                if (Style == IndexStyle.Unique)
                {
                    _uniqueItems.Clear();
                }

                // Records are built lazily as the loop runs. A stored index may set this before its
                // Style (still the default Unique then), so the unique lookup may be filled for a
                // non-unique index; it is read in Unique style only.
                IEnumerable<CompositeIndexRecord<T>> results = value.Select(x => new CompositeIndexRecord<T>(this, x.Key, x.Value));

                foreach (var indexRecord in results)
                {
                    _nonUniqueItems.Add(indexRecord);

                    if (Style == IndexStyle.Unique)
                    {
                        // A repeated serialized value replaces the entry.
                        _uniqueItems[indexRecord.GetIndexString()] = indexRecord;
                    }
                }
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Clear the lazy loaded values of the index records
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var indexRecord in _nonUniqueItems)
            {
                // T is a class, so this resets each cached object to null and forces it to be
                // loaded again.
                indexRecord.SetLoadedValue(default(T));
            }
        }

        /// <summary>
        /// Erase the contents of this index
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An empty index counts as sorted.
            NeedsSorted = false;
            _uniqueItems.Clear();
            _nonUniqueItems.Clear();
        }

        /// <summary>
        /// Deletes an object from the table using the primary key
        /// </summary>
        /// <param name="primaryKey">The PrimaryKey</param>
        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // The lookup is keyed by value, so finding a primary key means scanning all
                // entries; only the first match is removed.
                var items = _uniqueItems.Where(x => x.Value.PrimaryKey == primaryKey);

                if (items.Any())
                {
                    var item = items.First();

                    var key = item.Key;
                    _uniqueItems.Remove(key);
                    IsDirty = true;
                    NeedsSorted = true;
                }
            }

            // Only the first record with this primary key is removed from the list.
            var indexRecord = _nonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            if (indexRecord != null)
            {
                _nonUniqueItems.Remove(indexRecord);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        /// Returns the primary key value for an indexValue
        /// </summary>
        /// <param name="indexValue">The serialized index value</param>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            // The value is converted to a string and compared with the stored serialized string,
            // so callers must pass an already serialized value.
            var match = (string)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(string));

            IEnumerable<long> matches = _nonUniqueItems.Where(x => x.GetIndexString() == match).Select(x => x.PrimaryKey);

            return matches.ToList();
        }

        /// <summary>
        /// Get all primary keys in this index in descending order
        /// </summary>
        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Ordering is by the serialized string, so values compare as text, not by their
            // original types.
            return _nonUniqueItems.OrderByDescending(x => x.GetIndexString()).Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Get all primary keys in this index
        /// </summary>
        public override List<long> GetAllPrimaryKeys()
        {
            return _nonUniqueItems.Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Sort the index
        /// </summary>
        public override void SortIndex()
        {
            // The sorted copy is built before clearing so the same list instance is refilled;
            // references returned by Query stay valid.
            List<CompositeIndexRecord<T>> results = _nonUniqueItems.OrderBy(x => x.GetIndexString()).ToList();
            _nonUniqueItems.Clear();
            _nonUniqueItems.AddRange(results);
        }

        /// <summary>
        /// Add an entry to the index
        /// </summary>
        /// <param name="primaryKey">The PrimaryKey of the record object</param>
        /// <param name="indexValues">The index values for this record</param>
        public override void Insert(long primaryKey, System.Collections.Generic.List<object> indexValues)
        {
            string serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);

            // Duplicate values are rejected only for unique indices; a non-unique index accepts
            // them.
            if (Style == IndexStyle.Unique && _uniqueItems.ContainsKey(serializedValue))
            {
                throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
            }

            InsertRecord(primaryKey, serializedValue);
        }

        /// <summary>
        /// Updates an the index
        /// </summary>
        /// <param name="primaryKey">The PrimaryKey of the record object</param>
        /// <param name="indexValues">The index values for this record</param>
        public override void Update(long primaryKey, List<object> indexValues)
        {
            string serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);

            InternalUpdate(primaryKey, serializedValue);
        }

        /// <summary>
        /// Returns all CompositeIndexRecord
        /// </summary>
        public override List<CompositeIndexRecord<T>> Query()
        {
            // This is the live list, not a copy; changes made by the caller change the index.
            return _nonUniqueItems;
        }

        /// <summary>
        /// Queries for an exact match in the index
        /// </summary>
        /// <param name="indexValues">The values to match</param>
        /// <returns>The list of index records matched</returns>
        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(System.Collections.Generic.List<object> indexValues)
        {
            var results = new List<CompositeIndexRecord<T>>();
            string serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);

            if (Style == IndexStyle.Unique)
            {
                if (_uniqueItems.ContainsKey(serializedValue))
                {
                    // A unique index yields at most one record, taken from the dictionary rather
                    // than the list.
                    results.Add(_uniqueItems[serializedValue]);
                }
            }
            else
            {
                IEnumerable<CompositeIndexRecord<T>> matches = _nonUniqueItems.Where(x => x.GetIndexString() == serializedValue);

                results.AddRange(matches);
            }

            return results;
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Internal method to add a record to the index
        /// </summary>
        private void InsertRecord(long primaryKey, string serializedValue)
        {
            CompositeIndexRecord<T> indexRecord = new CompositeIndexRecord<T>(this, primaryKey, serializedValue);
            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.Unique)
            {
                _uniqueItems.Add(serializedValue, indexRecord);
            }

            _nonUniqueItems.Add(indexRecord);
        }

        /// <summary>
        /// Internal method to update an index record that handles unique composite indices
        /// </summary>
        /// <param name="primaryKey">The primary key to update</param>
        /// <param name="serializedValues">The serialized index values</param>
        private void InternalUpdate(long primaryKey, string serializedValues)
        {
            if (Style == IndexStyle.Unique)
            {
                UpdateForUnique(primaryKey, serializedValues);
            }

            // This runs for both styles, so the list of all records is updated even for unique
            // indices, and a record missing from the list is added.
            UpdateForNonUnique(primaryKey, serializedValues);
        }

        /// <summary>
        /// Updates a record in the lookup of a unique index
        /// </summary>
        /// <param name="primaryKey">The primary key to update</param>
        /// <param name="serializedValues">The serialized index values</param>
        private void UpdateForUnique(long primaryKey, string serializedValues)
        {
            // An update that would give this record a value already owned by another primary key
            // throws here, before the list of all records is touched, so both collections keep the
            // old value.
            if (_uniqueItems.ContainsKey(serializedValues))
            {
                //If the key exsits but the primary key does not match then there is a unique key conflict
                if (_uniqueItems[serializedValues].PrimaryKey != primaryKey)
                {
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(serializedValues, primaryKey, ClassName, IndexName));
                }

                //The value already belongs to this record
                return;
            }

            string matchingKey = null;
            bool foundConflict = false;

            // The dictionary is keyed by value, so finding this primary key's old entry needs a
            // linear scan; only the first match is removed.
            foreach (var item in _uniqueItems)
            {
                if (item.Value.PrimaryKey == primaryKey)
                {
                    matchingKey = item.Key;
                    foundConflict = true;
                    break;
                }
            }

            if (foundConflict)
            {
                _uniqueItems.Remove(matchingKey);
            }

            // The dictionary gets a new record object rather than the one held in _nonUniqueItems,
            // so after an update the two collections hold different record instances for the same
            // primary key.
            CompositeIndexRecord<T> record = new CompositeIndexRecord<T>(this, primaryKey, serializedValues); 
            _uniqueItems.Add(serializedValues, record);
            IsDirty = true;
        }

        /// <summary>
        /// Updates a record in the list of all index records
        /// </summary>
        /// <param name="primaryKey">The primary key to update</param>
        /// <param name="serializedValues">The serialized index values</param>
        private void UpdateForNonUnique(long primaryKey, string serializedValues)
        {
            CompositeIndexRecord<T> indexRecord;
            var primaryKeyMatch = new Func<CompositeIndexRecord<T>, bool>(x => x.PrimaryKey == primaryKey);

            indexRecord = _nonUniqueItems.FirstOrDefault(primaryKeyMatch);

            if (indexRecord != null)
            {
                if (indexRecord.GetIndexString() != serializedValues)
                {
                    IsDirty = true;
                    NeedsSorted = true;
                    indexRecord.SetIndexString(serializedValues);
                    // The cached object no longer matches the new values, so it is dropped.
                    indexRecord.SetLoadedValue(default(T));
                }
            }
            else
            {
                indexRecord = new CompositeIndexRecord<T>(this, primaryKey, serializedValues); 
                _nonUniqueItems.Add(indexRecord); 

                IsDirty = true;
                NeedsSorted = true;
            }
        }

        #endregion
    }
}

/*
 * Keeps a multi-column index for records of type T. Each row's column values are serialized by
 * ObjectArrayStringSerializer into one key string. Every entry goes into NonUniqueItems, a list of
 * records tied to primary keys. When Style is Unique, UniqueItems also maps each key string to a
 * record, which rejects duplicates and gives direct lookups. Insert, Update and Delete keep both
 * collections in step and raise the IsDirty and NeedsSorted flags. SerializedDictionary flattens
 * the list to primary key and key string pairs and rebuilds the collections from such pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Holds an index made up of multiple objects
    /// </summary>
    public class CompositeIndex<T> : BaseCompositeIndex<T> where T : class,new()
    {
        /// <summary>
        /// Serialized version of the unique index collection
        /// </summary>	
        public override Dictionary<long, string> SerializedDictionary
        {
            get
            {
                // Keyed by primary key, so ToDictionary throws ArgumentException if the list holds
                // two records with the same primary key.
                return (NonUniqueItems.Select(x => new { primaryKey = x.PrimaryKey, columnValues = x.ColumnValues() }))
                    .ToDictionary(k => k.primaryKey, v => v.columnValues);
            }
            set
            {
                // Setting rebuilds the list, and for a unique index also the map, sized to the
                // incoming count. A null value throws here, before anything is replaced. Loading
                // does not set IsDirty or NeedsSorted.
                NonUniqueItems = new List<CompositeIndexRecord<T>>(value.Count);
                if (Style == IndexStyle.Unique)
                {
                    UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>(value.Count);
                }

                foreach (var kvp in value.Select(kvp => new CompositeIndexRecord<T>(this, kvp.Key, kvp.Value)))
                {
                    NonUniqueItems.Add(kvp);
                    if (Style == IndexStyle.Unique)
                    {
                        // If two stored rows share a key string, Add throws here, so a unique
                        // index cannot be loaded with duplicates.
                        UniqueItems.Add(kvp.ColumnValues(), kvp);
                    }
                }
            }
        }

        /// <summary>
        /// Filled only for a unique index. It maps a key string to its record and serves duplicate
        /// checks and exact-match lookups.
        /// </summary>
        protected Dictionary<string, CompositeIndexRecord<T>> UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>();
        /// <summary>
        /// Holds every entry whatever the style, in insertion order until SortIndex reorders it by
        /// key string.
        /// </summary>
        protected List<CompositeIndexRecord<T>> NonUniqueItems = new List<CompositeIndexRecord<T>>();

        /// <summary>
        /// Clears the lazy loaded values
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (CompositeIndexRecord<T> indexRecord in NonUniqueItems)
            {
                // Only the cached value is dropped. Keys and order stay, and the index is not
                // marked dirty.
                indexRecord.LazyValue = null;
            }
        }

        /// <summary>
        /// Clears the index
        /// </summary>
        public override void Clear()
        {
            // Marked dirty because the contents changed. An empty list has nothing to sort, so
            // NeedsSorted is cleared.
            IsDirty = true;
            NeedsSorted = false;
            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }

        /// <summary>
        /// Insert a value into the index
        /// </summary>
        public override void Insert(long primaryKey, List<object> indexValues)
        {
            // Uniqueness is judged on the serialized string of all values together, not on any
            // single column.
            var indexValueParts = ObjectArrayStringSerializer.Serialize(indexValues);

            // Checked before anything changes, so a violation leaves both collections untouched.
            // The primary key itself is not checked for repeats.
            if (Style == IndexStyle.Unique && UniqueItems.ContainsKey(indexValueParts))
            {
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
            }

            ExecuteInsert(primaryKey, indexValueParts);
        }

        private void ExecuteInsert(long primaryKey, string indexValueParts)
        {
            //Add this to all indexes
            var indexRecord = new CompositeIndexRecord<T>(this, primaryKey, indexValueParts);

            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.Unique)
            {
                // The map and the list receive the same record object.
                UniqueItems.Add(indexValueParts, indexRecord);
            }

            NonUniqueItems.Add(indexRecord);
        }

        /// <summary>
        /// Updates the index with a value or inserts if needed
        /// </summary>
        public override void Update(long primaryKey, List<object> indexValues)
        {
            var indexValueParts = ObjectArrayStringSerializer.Serialize(indexValues);

            ExecuteUpdate(primaryKey, indexValueParts);
        }

        private void ExecuteUpdate(long primaryKey, string indexValueParts)
        {
            // For a unique index the map is reconciled first. It throws on a conflict before the
            // list is touched; only then is the list entry changed or added.
            if (Style == IndexStyle.Unique)
            {
                UniqueItemsContainsKey(primaryKey, indexValueParts);
            }

            UpdateForAllStyles(primaryKey, indexValueParts);
        }

        void UniqueItemsContainsKey(long primaryKey, string indexValueParts)
        {
            // If the new key string is already present, it belongs either to this row, which needs
            // no change, or to another row, which is a violation.
            if (UniqueItems.ContainsKey(indexValueParts))
            {
                // Row already exists in unique index
                if (UniqueItems[indexValueParts].PrimaryKey == primaryKey)
                {
                    return;
                }

                // Invalid update, different row exists in unique index
                string msg = Common.BuildUniqueIndexViolationMessage(indexValueParts.ToString(), primaryKey, ClassName, IndexName);                
                throw new NinjaDbProException(msg);
            }

            //Find anything in the unique items that has the primaryKey, and delete it 
            bool found = false;
            string keyForRemoval = null;
            // Finds the map entry holding this primary key, which is its old key string. Removing
            // that entry after the loop avoids changing the dictionary while enumerating it.
            foreach (var y in UniqueItems.Where(y => y.Value.PrimaryKey == primaryKey))
            {
                found = true;
                keyForRemoval = y.Key;
                break;
            }

            if (found)
            {
                UniqueItems.Remove(keyForRemoval);
            }

            //Insert the new item
            var indexRecord = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey) ?? new CompositeIndexRecord<T>(this, primaryKey, indexValueParts);
            UniqueItems.Add(indexValueParts, indexRecord);

            IsDirty = true;
        }

        /// <summary>
        /// Update for all the index styles
        /// </summary>
        void UpdateForAllStyles(long primaryKey, string indexValueParts)
        {
            // A linear scan over the whole list for the record with this primary key.
            CompositeIndexRecord<T> yy = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            if (yy is CompositeIndexRecord<T>)
            {
                // Only a changed key string marks the index dirty and needing a sort. The cached
                // LazyValue is cleared along with the change.
                if (yy.ColumnValues() != indexValueParts)
                {
                    IsDirty = true;
                    NeedsSorted = true;

                    yy.ColumnValues(indexValueParts);
                    yy.LazyValue = null;
                }
            }
            else
            {
                //Doesn't exist so just insert it
                var indexRecord = Style == IndexStyle.Unique && UniqueItems.ContainsKey(indexValueParts) ? UniqueItems[indexValueParts] : new CompositeIndexRecord<T>(this, primaryKey, indexValueParts);

                //Insert the new record
                NonUniqueItems.Add(indexRecord);

                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        /// Deletes the primary key from the index
        /// </summary>
        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // The map is keyed by key string, so the entry for this primary key is found by
                // scanning its values.
                if (UniqueItems.Any(x => x.Value.PrimaryKey == primaryKey))
                {
                    //Get the key and remove it
                    string key = UniqueItems.First(x => x.Value.PrimaryKey == primaryKey).Key;
                    UniqueItems.Remove(key);

                    IsDirty = true;
                    NeedsSorted = true;
                }
            }

            // The list entry is removed on its own. An unknown primary key changes nothing and
            // leaves the flags as they were.
            CompositeIndexRecord<T> x = NonUniqueItems.FirstOrDefault(y => y.PrimaryKey == primaryKey);
            if (x is CompositeIndexRecord<T>)
            {
                NonUniqueItems.Remove(x);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        /// Gets the list of primary keys associated with a particular index value
        /// </summary>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            object primaryKeys;
            // The value is matched against each key string as a whole, so the caller must pass the
            // full serialized form. It is not split into columns. Every record is checked with
            // Common.Compare in a linear scan.
            string str = (string)Common.ChangeType(indexValue, typeof(object), typeof(string));

            IEnumerable<CompositeIndexRecord<T>> matches = NonUniqueItems.Where(x => Common.Compare(x.ColumnValues(), str));
            primaryKeys = matches.Select(x => x.PrimaryKey).ToList<long>();
            
            return (List<long>)primaryKeys;
        }

        /// <summary>
        /// Gets all primary keys sorted descending
        /// </summary>
        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Sorts a copy by key string with the default, culture-sensitive string comparer. The
            // order of NonUniqueItems is left unchanged.
            return NonUniqueItems
                .OrderByDescending(x => x.ColumnValues())
                .Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Returns all primary keys in the index
        /// </summary>
        public override List<long> GetAllPrimaryKeys()
        {
            return NonUniqueItems.Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Sorts the index
        /// </summary>
        public override void SortIndex()
        {
            // Builds a new list ordered by key string. OrderBy is stable, so rows with equal keys
            // keep their relative order.
            NonUniqueItems = NonUniqueItems.OrderBy(x => x.ColumnValues()).ToList();

        }

        /// <summary>
        /// Gets the items
        /// </summary>
        public override List<CompositeIndexRecord<T>> Query()
        {
            // Returns the live list, not a copy. Changes made by the caller alter the index
            // itself. After SortIndex or SerializedDictionary replaces the list, the caller still
            // holds the old list.
            return NonUniqueItems;
        }

        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            List<CompositeIndexRecord<T>> results = new List<CompositeIndexRecord<T>>();
            
            string indexValue = ObjectArrayStringSerializer.Serialize(indexValues);

            //Look in unique
            if (Style == IndexStyle.Unique)
            {
                // A unique index answers from the map in one lookup and yields at most one record.
                // Other styles scan the list for every record whose key string is equal.
                if (UniqueItems.ContainsKey(indexValue))
                {
                    results.Add(UniqueItems[indexValue]);
                }
            }
            else
            {
                results.AddRange(NonUniqueItems.Where(x => x.ColumnValues() == indexValue));
            }

            return results;
        }
    }
}

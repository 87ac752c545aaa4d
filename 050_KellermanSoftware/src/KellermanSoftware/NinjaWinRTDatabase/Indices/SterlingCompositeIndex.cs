/*
 * Keeps a composite index in memory as a list of records, each pairing a primary key with the
 * index values serialized into one string. Lookups and the unique check compare these strings and
 * scan the whole list. Insert, Update, Delete and Clear set the dirty flag, and inserts and
 * changed keys also flag the index for sorting. Setting SerializedDictionary rebuilds the list
 * from stored key/string pairs.
 */
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public class SterlingCompositeIndex<T> : BaseCompositeIndex<T>
        where T : class, new()
    {
        public SterlingCompositeIndex()
        {
            Records = new List<CompositeIndexRecord<T>>();

        }
        protected List<CompositeIndexRecord<T>> Records { get; set; }

        public override Dictionary<long, string> SerializedDictionary
        {
            // Replaces the whole list; each entry becomes a record owned by this index that holds
            // its primary key and serialized string.
            set { Records = value.Select(kvp => new CompositeIndexRecord<T>(this, kvp.Key, kvp.Value)).ToList(); }
        }

        public override void ClearLazyLoadedValues()
        {
            foreach (var record in Records)
            {
                record.SetLazyValue(null);
            }
        }

        public override void Clear()
        {
            IsDirty = true;
            // An empty list has nothing to sort, so the sort flag is reset along with the
            // contents.
            NeedsSorted = false;
            Records.Clear();
        }

        public override void Delete(long primaryKey)
        {            
            // Only the first record with this key is removed. An unknown key changes nothing and
            // leaves IsDirty as it was.
            var record = Records.FirstOrDefault(v => v.PrimaryKey == primaryKey);

            if (record != null)
            {
                Records.Remove(record);
                IsDirty = true;
            }
        }

        public override List<long> GetPrimaryKeys(object indexValue)
        {
            IEnumerable<long> keys = null;

            // The value is converted to a string and matched against each record's serialized key,
            // so it matches only when the converted text equals the stored form exactly.
            var serializedString = (string)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(string));
                
            var records = Records.Where(r => r.GetIndexKey() == serializedString);
            keys = records.Select(r => r.PrimaryKey);
            
            return keys.ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            return Records.Select(v => v.PrimaryKey).ToList();
        }

        public override List<CompositeIndexRecord<T>> Query()
        {
            // live table so return non-serialized index
            return Records;
        }

        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            var serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);
            return Records.Where(r => r.GetIndexKey() == serializedValue).ToList();
        }

        public override void Insert(long primaryKey, List<object> indexValues)
        {
            var serializedValues = ObjectArrayStringSerializer.Serialize(indexValues);

            // Uniqueness is judged on serialized strings, and the exception is thrown before
            // anything is added.
            if (Style == IndexStyle.Unique)
            {
                var violation = Records.Any(r => r.GetIndexKey() == serializedValues);

                if (violation)
                {
                    var message = BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName);
                    throw new NinjaDbProException(message);
                }
            }

            Insert(primaryKey, serializedValues);
        }

        /// <summary>
        /// Does no unique check; Update also reaches this overload directly when its key is
        /// unknown.
        /// </summary>
        private void Insert(long primaryKey, string indexValue)
        {
            IsDirty = true;
            NeedsSorted = true;
            Records.Add(new CompositeIndexRecord<T>(this, primaryKey, indexValue));            
        }

        public override void Update(long primaryKey, List<object> indexValues)
        {            
            var serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);
            var record = Records.FirstOrDefault(v => v.PrimaryKey == primaryKey);

            // An unknown key becomes an insert, skipping the unique check.
            if (record == null)
            {
                Insert(primaryKey, serializedValue);
                return;
            }

            // Unchanged values leave the flags and the record's cached value untouched.
            if (record.GetIndexKey() == serializedValue) return;
            
            IsDirty = true;
            NeedsSorted = true;
            record.SetIndexKey(serializedValue);
            // Clears the record's cached value, which was tied to the old index values.
            record.SetLazyValue(null);
        }
    }
}

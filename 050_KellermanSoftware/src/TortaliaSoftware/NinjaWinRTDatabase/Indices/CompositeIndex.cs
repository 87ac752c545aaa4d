/*
 * Maintains a composite index over objects of type T, where each record pairs a primary key with
 * one string built by serializing a list of index values. Every record lives in _nonUniqueItems;
 * when Style is Unique the same records are also keyed by that string in _uniqueItems, which is
 * what detects duplicates. Insert and Update serialize the values and then call DoInsert or
 * DoUpdate, which change both collections and raise IsDirty and NeedsSorted. The
 * SerializedDictionary setter rebuilds both collections from stored primary-key/string pairs.
 * SortIndex reorders the list in place by key string.
 */
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    public class CompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        /// <summary>
        /// Filled only on Unique-style paths, so it stays empty for other styles; holds one record
        /// per serialized key.
        /// </summary>
        protected Dictionary<string, CompositeIndexRecord<T>> _uniqueItems
            = new Dictionary<string, CompositeIndexRecord<T>>();

        /// <summary>
        /// Holds every record whatever the style; primary-key lookups, Query and SortIndex read
        /// only this list.
        /// </summary>
        protected List<CompositeIndexRecord<T>> _nonUniqueItems = new List<CompositeIndexRecord<T>>();

        public override Dictionary<long, string> SerializedDictionary
        {
            // Rebuilds from stored pairs and leaves IsDirty and NeedsSorted untouched. For a
            // unique index, two pairs with the same key string make Dictionary.Add throw
            // ArgumentException partway through the rebuild.
            set
            {
                _nonUniqueItems.Clear();

                if (Style == IndexStyle.Unique)
                {
                    _uniqueItems.Clear();
                }

                foreach (var item in value.Select(SerializedKeyPairToCompositeIndexRecord))
                {
                    _nonUniqueItems.Add(item);
                    if (Style == IndexStyle.Unique)
                    {
                        _uniqueItems.Add(item.GetIndexKey(), item);
                    }
                }
            }
        }

        public override void ClearLazyLoadedValues()
        {
            // Sets each record's cached object to null, the default for the reference type T.
            foreach (var rec in _nonUniqueItems)
            {
                rec.SetLazyValue(default(T));
            }
        }

        public override void Clear()
        {
            IsDirty = true;
            // An empty list needs no ordering, so NeedsSorted is cleared while IsDirty records the
            // change.
            NeedsSorted = false;

            _uniqueItems.Clear();
            _nonUniqueItems.Clear();
        }

        private CompositeIndexRecord<T> SerializedKeyPairToCompositeIndexRecord(KeyValuePair<long, string> keyPair)
        {
            return new CompositeIndexRecord<T>(this, keyPair.Key, keyPair.Value);
        }

        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // The dictionary is keyed by index string, so finding a primary key needs a linear
                // scan; only the first match is removed.
                var records = _uniqueItems.Where(i => i.Value.PrimaryKey == primaryKey);

                if (records.Any())
                {
                    var rec = records.First();
                    var key = rec.Key;
                    _uniqueItems.Remove(key);

                    IsDirty = true;
                    NeedsSorted = true;
                }
            }

            // If the primary key is absent from both collections, nothing changes and the flags
            // stay as they were.
            var item = _nonUniqueItems.FirstOrDefault(i => i.PrimaryKey == primaryKey);

            if (item != null)
            {
                _nonUniqueItems.Remove(item);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        public override List<long> GetPrimaryKeys(object indexValue)
        {
            // Matches only records whose key string equals the converted value exactly.
            var searchKey = (string) ReflectionCache.ConvertValue(indexValue, typeof (object), typeof (string));
            var items = _nonUniqueItems.Where(i => i.GetIndexKey() == searchKey).Select(i => i.PrimaryKey);

            return items.ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            var items = _nonUniqueItems.Select(i => i.PrimaryKey);
            return items.ToList<long>();
        }

        public override void SortIndex()
        {
            // Sorts by the serialized string, not the original values. The list is refilled rather
            // than replaced, so a reference already returned by Query sees the new order.
            // NeedsSorted is not reset here.
            var sorted = _nonUniqueItems.OrderBy(i => i.GetIndexKey()).ToList();
            _nonUniqueItems.Clear();

            _nonUniqueItems.AddRange(sorted);
        }

        public override void Insert(long primaryKey, List<object> indexValues)
        {
            var searchKey = ObjectArrayStringSerializer.Serialize(indexValues);

            // Non-unique indexes accept any number of records with the same key string.
            if (Style == IndexStyle.Unique && _uniqueItems.ContainsKey(searchKey))
            {
                var msg = BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName);
                throw new NinjaDbProException(msg);
            }
            else
            {
                DoInsert(primaryKey, searchKey);
            }
        }

        public override void Update(long primaryKey, List<object> indexValues)
        {
            var indexValue = ObjectArrayStringSerializer.Serialize(indexValues);
            DoUpdate(primaryKey, indexValue);
        }

        public override List<CompositeIndexRecord<T>> Query()
        {
            // Returns the live list, not a copy, so changes made by callers alter the index.
            return _nonUniqueItems;
        }

        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            var indexValue = ObjectArrayStringSerializer.Serialize(indexValues);

            var items = new List<CompositeIndexRecord<T>>();
            // A unique index yields at most one record through the dictionary; otherwise every
            // record is scanned.
            if (Style == IndexStyle.Unique)
            {
                if (_uniqueItems.ContainsKey(indexValue))
                {
                    items.Add(_uniqueItems[indexValue]);
                }
            }
            else
            {
                var nonUniqueItems =
                    from item in _nonUniqueItems where item.GetIndexKey() == indexValue select item;

                items.AddRange(nonUniqueItems);
            }

            return items;
        }

        /// <summary>
        /// Adds a new index record
        /// </summary>
        private void DoInsert(long primaryKey, string indexValue)
        {
            var newRecord = new CompositeIndexRecord<T>(this, primaryKey, indexValue);
            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.Unique)
            {
                // Insert has already checked ContainsKey, so this Add does not meet a duplicate.
                _uniqueItems.Add(indexValue, newRecord);
            }

            _nonUniqueItems.Add(newRecord);
        }

        /// <summary>
        /// Update or add the value if it does not already exist
        /// </summary>
        private void DoUpdate(long primaryKey, string indexValue)
        {
            // The dictionary is updated first, so a violation thrown there leaves the list
            // unchanged.
            if (Style == IndexStyle.Unique)
            {
                DoUniqueUpdate(primaryKey, indexValue);
            }

            DoNonUniqueUpdate(primaryKey, indexValue);
        }

        /// <summary>
        /// Update a unique index value with the new value
        /// </summary>
        private void DoUniqueUpdate(long primaryKey, string indexValue)
        {
            //Do we already have a match for this
            if (_uniqueItems.ContainsKey(indexValue))
            {
                //Make sure it is for the same primary key
                if (_uniqueItems[indexValue].PrimaryKey != primaryKey)
                {
                    // Thrown only when a different primary key already holds the new key. The same
                    // primary key with the same key returns early, and then only the list update
                    // runs.
                    var msg = BuildUniqueIndexViolationMessage(CaptionAttribute.ConvertToString<object>(indexValue, 502, 503), primaryKey, ClassName, IndexName);
                    throw new NinjaDbProException(msg);
                }
                else
                {
                    return;
                }
            }


            // Finds this primary key's old entry and removes it so the dictionary keeps one entry
            // per primary key. For example, moving primary key 7 from "a" to "b" removes "a" and
            // adds "b".
            bool found = false;
            string prevValue = null;

            foreach (var keyPair in _uniqueItems)
            {
                if (keyPair.Value.PrimaryKey == primaryKey)
                {
                    found = true;
                    prevValue = keyPair.Key;
                    break;
                }
            }

            if (found)
            {
                _uniqueItems.Remove(prevValue);
            }

            var rec = new CompositeIndexRecord<T>(this, primaryKey, indexValue);
            _uniqueItems.Add(indexValue, rec);

            // Only IsDirty is set here; DoNonUniqueUpdate sets NeedsSorted when the key actually
            // changes.
            IsDirty = true;
        }

        /// <summary>
        /// Update a non unique index value with a new value
        /// </summary>
        private void DoNonUniqueUpdate(long primaryKey, string indexValue)
        {
            // Works as an upsert: a missing primary key adds a record, a different key edits the
            // record in place, and an identical key changes nothing.
            CompositeIndexRecord<T> result = _nonUniqueItems.FirstOrDefault(i => i.PrimaryKey == primaryKey);
            if (result == null)
            {
                var newRecord = new CompositeIndexRecord<T>(this, primaryKey, indexValue);
                _nonUniqueItems.Add(newRecord);

                IsDirty = true;
                NeedsSorted = true;
            }
            else if (result.GetIndexKey() != indexValue)
            {
                IsDirty = true;
                NeedsSorted = true;
                result.SetIndexKey(indexValue);
                // The record's key now differs, so its cached object is cleared.
                result.SetLazyValue(default(T));
            }
        }
    }
}

/*
 * Keeps an index from primary keys to one converted value per record of type T. Every record is
 * held in _orderedItems; when Style is not NonUnique, records with a non-null value are also held
 * in _items under their value, so Insert and Update can reject a second primary key with the same
 * value. Inserts and changed updates set NeedsSorted, and GetAllPrimaryKeys sorts by value only
 * when it is next called; every change sets IsDirty. The SerializedDictionary setter rebuilds both
 * collections from stored key/value pairs.
 */
namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using KellermanSoftware.Indexing;

    /// <summary>
    /// Index over a single value
    /// </summary>
    public class SingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex>  where T : class, new()
    {
        /// <summary>
        /// Filled only when Style is Unique. It maps each index value to its single record,
        /// which is what enforces uniqueness.
        /// </summary>
        private readonly Dictionary<TIndex, SingleIndexRecord<T, TIndex>> _items =
            new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>();

        /// <summary>
        /// Holds every record whatever the Style, including null values that _items skips; it is in
        /// value order only after SortIndex has run.
        /// </summary>
        private readonly List<SingleIndexRecord<T, TIndex>> _orderedItems = new List<SingleIndexRecord<T, TIndex>>();

        /// <inheritdoc />
        public override Dictionary<long, TIndex> SerializedDictionary
        {
            set
            {
                // Each pair's key becomes the primary key and its value the index value; the
                // Select is lazy and is enumerated once by the loop below, after the clearing.
                var records = value.Select(item => new SingleIndexRecord<T, TIndex>(this, item.Key, item.Value));
                _orderedItems.Clear();
                if (Style != IndexStyle.NonUnique)
                {
                    // A NonUnique index never fills _items, so there is nothing to clear.
                    _items.Clear();
                }

                foreach (SingleIndexRecord<T, TIndex> record in records)
                {
                    _orderedItems.Add(record);
                    // Null values are skipped because a Dictionary cannot hold a null key; a value
                    // repeated in the stored pairs makes Dictionary.Add throw ArgumentException
                    // partway through the rebuild.
                    if (Style != IndexStyle.NonUnique && record.Index != null) _items.Add(record.Index, record);
                }
            }
        }

        /// <inheritdoc />
        public override void ClearLazyLoadedValues()
        {
            foreach (SingleIndexRecord<T, TIndex> item in _orderedItems)
            {
                // Passes default(T) to every record; this is null, because T is constrained to a
                // class.
                item.SetLazyValue(default(T));
            }
        }

        /// <inheritdoc />
        public override void Clear()
        {
            IsDirty = true;
            // An empty list has nothing to sort, so NeedsSorted is reset, while IsDirty records
            // the change.
            NeedsSorted = false;

            _items.Clear();
            _orderedItems.Clear();
        }

        /// <inheritdoc />
        public override void Delete(long primaryKey)
        {
            if (Style != IndexStyle.NonUnique)
            {
                // The hash is keyed by value rather than primary key, so finding the entry takes a
                // linear scan, and only the first match is removed.
                var foundInHash = _items.Where(item => item.Value.PrimaryKey == primaryKey);
                if (foundInHash.Any())
                {
                    var foundValue = foundInHash.First().Key;
                    _items.Remove(foundValue);
                    IsDirty = true;
                }
            }

            // Only the first record with this primary key is removed.
            var entry = _orderedItems.FirstOrDefault(i => i.PrimaryKey == primaryKey);
            if (entry != null)
            {
                _orderedItems.Remove(entry);
                IsDirty = true;
            }
        }

        /// <inheritdoc />
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            // The lookup is a linear scan even when the hash exists, and results follow the list's
            // current order, which may not be sorted.
            TIndex convertedValue = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            IEnumerable<SingleIndexRecord<T, TIndex>> ordered =
                _orderedItems.Where(item => EqualityComparer<TIndex>.Default.Equals(item.Index, convertedValue));

            IEnumerable<long> pks = ordered.Select(i => i.PrimaryKey);
            return pks.ToList();
        }

        /// <inheritdoc />
        public override List<long> GetAllPrimaryKeys()
        {
            // Sorting waits until keys are needed in order: after inserting values 5 then 2, the
            // list is [5, 2] with NeedsSorted true, so this call sorts it to [2, 5] and returns
            // their keys in that order.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            IEnumerable<long> pks = _orderedItems.Select(i => i.PrimaryKey);

            return pks.ToList();
        }

        /// <inheritdoc />
        public override void SortIndex()
        {
            // OrderBy is a stable sort using the default comparer, so equal values keep their
            // insertion order. Refilling the existing list keeps the same instance that Query
            // hands out.
            List<SingleIndexRecord<T, TIndex>> sorted = _orderedItems.OrderBy(i => i.Index).ToList();
            _orderedItems.Clear();
            _orderedItems.AddRange(sorted);
        }

        /// <inheritdoc />
        public override void Insert(long primaryKey, object indexValue)
        {
            TIndex convertedValue = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            var record = new SingleIndexRecord<T, TIndex>(this, primaryKey, convertedValue);

            IsDirty = true;
            NeedsSorted = true;
            // Null values skip the uniqueness check, so several records may share a null value
            // even in a unique index.
            if (Style != IndexStyle.NonUnique && convertedValue != null)
            {
                if (_items.ContainsKey(convertedValue))
                {
                    // Nothing has been added to either collection yet, so a rejected insert leaves
                    // both unchanged, although IsDirty and NeedsSorted are already set.
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName));
                }

                _items.Add(convertedValue, record);
            }

            _orderedItems.Add(record);
        }

        /// <inheritdoc />
        public override void Update(long primaryKey, object indexValue)
        {
            // The hash is updated first, so a uniqueness violation throws before the ordered
            // record is changed.
            if (Style != IndexStyle.NonUnique)
                UpdateFromHash(primaryKey, indexValue);

            UpdateFromOrdered(primaryKey, indexValue);
        }

        private void UpdateFromHash(long primaryKey, object indexValue)
        {
            //Use NEW value to search 
            TIndex convertedValue = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            // When the new value already belongs to this same primary key, the hash is left as it
            // is.
            if (convertedValue != null && _items.ContainsKey(convertedValue))
            {
                //See if key matches for update...it is ok
                if (_items[convertedValue].PrimaryKey != primaryKey)
                {
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName,
                        IndexName));
                }
            }
            else
            {
                //Find the OLD value based on primary key
                TIndex oldValue = default(TIndex);
                bool oldValueFound = false;
                // The hash is keyed by value, so the old entry is found by scanning for the
                // primary key.
                foreach (KeyValuePair<TIndex, SingleIndexRecord<T, TIndex>> kv in _items)
                {
                    if (kv.Value.PrimaryKey == primaryKey)
                    {
                        oldValueFound = true;
                        oldValue = kv.Key;
                        break;
                    }
                }

                //Remove the old value.  Insert the new value. 
                if (oldValueFound)
                {
                    _items.Remove(oldValue);
                }

                // The hash shares the record object kept in _orderedItems for the same key.
                SingleIndexRecord<T, TIndex> newRecord = _orderedItems.FirstOrDefault(i => i.PrimaryKey == primaryKey);
                // With no record for this key, the update acts as an insert; UpdateFromOrdered
                // then finds this record with an equal value and leaves it alone.
                if (newRecord == null)
                {
                    newRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, convertedValue);
                    _orderedItems.Add(newRecord);
                    NeedsSorted = true;
                }
                // A null new value leaves the record out of the hash while it stays in the ordered
                // list.
                if (convertedValue != null)
                    _items.Add(convertedValue, newRecord);
                IsDirty = true;
            }
        }

        private void UpdateFromOrdered(long primaryKey, object indexValue)
        {
            TIndex convertedValue = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            SingleIndexRecord<T, TIndex> entry = _orderedItems.FirstOrDefault(i => i.PrimaryKey == primaryKey);
            if (entry == null)
            {
                entry = new SingleIndexRecord<T, TIndex>(this, primaryKey, convertedValue);
                _orderedItems.Add(entry);
                IsDirty = true;
                NeedsSorted = true;
            }
            else if (!EqualityComparer<TIndex>.Default.Equals(entry.Index, convertedValue))
            {
                // The record is changed in place, and it is the same object that _items holds, so
                // both views see the new value.
                IsDirty = true;
                NeedsSorted = true;
                entry.Index = convertedValue;
                entry.SetLazyValue(default(T));
            }
        }

        /// <inheritdoc />
        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Returns the live list, not a copy, and no sort is triggered, so its order is
            // whatever the last sort and later inserts left.
            return _orderedItems;
        }

        /// <inheritdoc />
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            var retVal = new List<SingleIndexRecord<T, TIndex>>();
            // A unique index with a non-null value needs one hash lookup and yields at most one
            // record; null values and NonUnique indexes fall back to a scan, because the hash
            // never holds null keys.
            if (Style != IndexStyle.NonUnique && indexValue != null)
            {
                if (_items.ContainsKey(indexValue))
                {
                    retVal.Add(_items[indexValue]);
                }
            }
            else
            {
                IEnumerable<SingleIndexRecord<T, TIndex>> ordered =
                    _orderedItems.Where(item => EqualityComparer<TIndex>.Default.Equals(item.Index, indexValue));

                retVal.AddRange(ordered);
            }

            return retVal;
        }
    }
}

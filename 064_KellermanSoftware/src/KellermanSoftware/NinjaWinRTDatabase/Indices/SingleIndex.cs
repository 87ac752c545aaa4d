/*
 * Keeps a one-value index for stored objects of type T, mapping each primary key to a TIndex
 * value. All records live in a list used for scans and ordered key listings. In Unique style, a
 * dictionary from value to the same record object also gives exact lookups and rejects duplicates.
 * Insert, Update and Delete keep both collections in step and set IsDirty, and Insert and changed
 * values set NeedsSorted so that GetAllPrimaryKeys re-sorts the list before reading it.
 * SerializedDictionary rebuilds both collections from a primary-key-to-value map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Interfaces;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public class SingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        #region Constructors

        #endregion

        #region Fields
        /// <summary>
        /// Filled only in Unique style and only for non-null values; each entry is the same record
        /// object held in _indexList, so a change to a record shows through both.
        /// </summary>
        private readonly Dictionary<TIndex, SingleIndexRecord<T, TIndex>> _valueLookup = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>();
        /// <summary>
        /// Holds the records in the order they were added until SortIndex orders them by value.
        /// </summary>
        readonly List<SingleIndexRecord<T, TIndex>> _indexList = new List<SingleIndexRecord<T, TIndex>>();
        #endregion

        #region Public Properties

        public override Dictionary<long, TIndex> SerializedDictionary
        {
            // Each record contributes its primary key and value; the list's order is not carried
            // into the returned dictionary.
            get => _indexList.ToDictionary(x => x.PrimaryKey, x => x.Index);

            set
            {
                _indexList.Clear();

                // In non-unique style the lookup is left untouched, since that style never reads
                // it.
                if (Style == IndexStyle.Unique)
                {
                    _valueLookup.Clear();
                }
                
                // The query is deferred, so each record is created only as the loop below
                // enumerates it.
                var items = from n in value select new SingleIndexRecord<T, TIndex>(this, n.Key, n.Value);

                foreach (var item in items)
                {
                    _indexList.Add(item); 
                    if (Style == IndexStyle.Unique && item.Index != null)
                    {
                        // A stored index may set this before its Style (still the default
                        // Unique then), so a repeated value of a non-unique index replaces the
                        // entry; the lookup is read in Unique style only.
                        _valueLookup[item.Index] = item;
                    }
                }
            }
        }

        #endregion

        #region Implementation of IIndex

        public override void ClearLazyLoadedValues()
        {
            foreach (var value in _indexList)
            {
                // Drops each record's cached object while keeping its primary key and index value.
                value.SetLazyValue(default(T));
            }
        }

        public override void Clear()
        {
            IsDirty = true;
            // An empty list needs no sort.
            NeedsSorted = false;
            _valueLookup.Clear();
            _indexList.Clear();
        }

        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // The lookup is keyed by value, so the entry for a primary key can only be found
                // by scanning its values.
                var matches = _valueLookup.Where(x => x.Value.PrimaryKey == primaryKey);

                if (matches.Any())
                {
                    TIndex key = matches.First().Key;
                    _valueLookup.Remove(key);
                    IsDirty = true;
                }
            }

            // Only the first record with this primary key is removed.
            var foundItem = _indexList.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            if (foundItem != null)
            {
                _indexList.Remove(foundItem);
                IsDirty = true;
            }
        }

        public override List<long> GetPrimaryKeys(object indexValue)
        {
            // Uses the same conversion as Insert, so the comparison below is made against values
            // stored the same way.
            var castedValue = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            // Scans the whole list in either style, and the matches come back in list order.
            var items = _indexList.Where(x => EqualityComparer<TIndex>.Default.Equals(x.Index, castedValue));

            var values = items.Select(x => x.PrimaryKey);

            return values.ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Sorts a copy on each call and leaves the list and NeedsSorted as they are.
            var items = _indexList.OrderByDescending(x => x.Index).Select(x => x.PrimaryKey);

            return items.ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            // Insert and changed values only set the flag, so sorting is put off until keys are
            // requested in order here.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            var items = _indexList.Select(x => x.PrimaryKey);
            return items.ToList();
        }

        public override void SortIndex()
        {
            // OrderBy is stable and uses the default comparer for TIndex, so records with equal
            // values keep their relative order.
            var sortedItems = _indexList.OrderBy(x => x.Index).ToList();

            _indexList.Clear();

            _indexList.AddRange(sortedItems);
        }

        public override void Insert(long primaryKey, object indexValue)
        {
            var castedValue = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            var indexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, castedValue);

            IsDirty = true;
            NeedsSorted = true;

            // Null values are kept out of the lookup, so several records may hold null in a Unique
            // index.
            if (Style == IndexStyle.Unique && castedValue != null)
            {
                if (!_valueLookup.ContainsKey(castedValue))
                {
                    _valueLookup.Add(castedValue, indexRecord);
                }
                else
                {
                    // The throw comes before the record reaches the list, so a rejected insert
                    // leaves both collections unchanged, though IsDirty and NeedsSorted are
                    // already set.
                    string msg = BuildUniqueIndexViolationMessage(indexValue, primaryKey, base.ClassName, base.IndexName);
                    throw new NinjaDbProException(msg);
                }
            }

            _indexList.Add(indexRecord);
        }

        public override void Update(long primaryKey, object indexValue)
        {
            if (Style == IndexStyle.Unique)
            {
                // Runs first so that a uniqueness violation throws before the list is touched; if
                // this adds the record itself, UpdateList then finds an equal value and returns.
                UpdateDictionary(primaryKey, indexValue);
            }

            UpdateList(primaryKey, indexValue);
        }

        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Returns the live list, not a copy, so a caller that changes it changes the index.
            return _indexList;
        }
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            var recsToReturn = new List<SingleIndexRecord<T, TIndex>>();

            // Null values never enter the lookup, so a null query in Unique style falls through to
            // the scan below.
            if (Style == IndexStyle.Unique && indexValue != null)
            {
                if (_valueLookup.ContainsKey(indexValue))
                {
                    recsToReturn.Add(_valueLookup[indexValue]);
                }
            }
            else
            {
                var recs = this._indexList.Where(x => EqualityComparer<TIndex>.Default.Equals(x.Index, indexValue));
                recsToReturn.AddRange(recs);
            }

            return recsToReturn;
        }

        #endregion

        #region Private Methods

        private void UpdateDictionary(long primaryKey, object indexValue)
        {
            TIndex ind = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            // Example: if value 7 is held by key 3, Update(3, 7) returns here with no change,
            // while Update(4, 7) throws.
            if (ind != null && _valueLookup.ContainsKey(ind))
            {
                if (_valueLookup[ind].PrimaryKey == primaryKey)
                {
                    return;
                }

                string msg = BuildUniqueIndexViolationMessage(indexValue, primaryKey, base.ClassName, base.IndexName);
                throw new NinjaDbProException(msg);
            }

            //Find the old value and then update them
            bool foundKey = false;
            TIndex keyToRemove = default(TIndex);

            // Finds this key's old value by scanning, because the lookup is keyed by value.
            using (var enumerator = _valueLookup.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    var pair = enumerator.Current;

                    if (pair.Value.PrimaryKey == primaryKey)
                    {
                        foundKey = true;
                        keyToRemove = pair.Key;

                        break;
                    }
                }
            }

            if (foundKey)
            {
                // Removing after the loop avoids changing the dictionary while it is being
                // enumerated.
                _valueLookup.Remove(keyToRemove);
            }

            // The lookup shares the record kept in _indexList for the same key; if there is none,
            // a new record is added to both.
            SingleIndexRecord<T, TIndex> indexToAdd = _indexList.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            if (indexToAdd == null)
            {
                indexToAdd = new SingleIndexRecord<T, TIndex>(this, primaryKey, ind);
                _indexList.Add(indexToAdd);
                NeedsSorted = true;
            }

            // A null new value leaves the key out of the lookup, matching Insert.
            if (ind != null)
                _valueLookup.Add(ind, indexToAdd);

            IsDirty = true;
        }

        private void UpdateList(long primaryKey, object indexValue)
        {
            var castedValue = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            SingleIndexRecord<T, TIndex> found = this._indexList.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            if (found == null)
            {
                found = new SingleIndexRecord<T, TIndex>(this, primaryKey, castedValue);
                _indexList.Add(found);
                IsDirty = true;
                NeedsSorted = true;
            }
            else
            {
                // An unchanged value returns without setting IsDirty or NeedsSorted.
                if (EqualityComparer<TIndex>.Default.Equals(found.Index, castedValue))
                {
                    return;
                }

                IsDirty = true;
                NeedsSorted = true;
                found.Index = castedValue;
                // The record's value changed, so its cached object is dropped.
                found.SetLazyValue(default(T));
            }
        }

        
        #endregion
    }
}

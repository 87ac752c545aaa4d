/*
 * Keeps a single-value index in memory as a list of records, each pairing a primary key with a
 * typed index value. Insert, Update and Delete change that list and set IsDirty and NeedsSorted.
 * GetAllPrimaryKeys sorts the list by index value only when NeedsSorted is set.
 * SerializedDictionary turns the records into a primary-key-to-value map and builds them back from
 * one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public class SterlingSingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        public SterlingSingleIndex()
        {
            Records = new List<SingleIndexRecord<T, TIndex>>();
        }

        protected List<SingleIndexRecord<T, TIndex>> Records { get; set; }

        public override Dictionary<long, TIndex> SerializedDictionary
        {
            get
            {
                // ToDictionary throws if two records share a primary key, which Insert can create
                // when Style is not FAIL.
                return Records.ToDictionary(p => p.PrimaryKey, p => p.Index);
            }
            set
            {
                // Each map entry becomes a new record owned by this index, replacing the whole
                // list.
                var serializedRecords = value.Select(p => new SingleIndexRecord<T, TIndex>(this, p.Key, p.Value));
                Records = serializedRecords.ToList();
            }
        }

        public override void ClearLazyLoadedValues()
        {
            // For a class T, default(T) is null, so every record drops its cached lazily loaded
            // object.
            foreach (var p in Records)
                p.SetLazyValue(default(T));
        }

        public override void Clear()
        {
            IsDirty = true;
            // An empty list is already in order, so no sort is pending.
            NeedsSorted = false;
            Records.Clear();
        }

        public override void Delete(long primaryKey)
        {
            var record = Records.FirstOrDefault(p => p.PrimaryKey == primaryKey);
            if (record != null)
            {
                Records.Remove(record);
                IsDirty = true;
            }

            // This is set even when no record matched the key.
            NeedsSorted = true;
        }

        public override List<long> GetPrimaryKeys(object indexValue)
        {
            IEnumerable<long> keys = null;

            // Converting to TIndex first lets the typed equality comparer match stored values, for
            // example an object-boxed value against a TIndex key.
            var index = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex)); 
            
            var recordsMatchingIndex = Records.Where(
                    p => EqualityComparer<TIndex>.Default.Equals(p.Index, index));

            if (recordsMatchingIndex != null)
                keys = recordsMatchingIndex.Select(p => p.PrimaryKey);

            return keys.ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // The order is computed on every call from the current list, whatever NeedsSorted
            // says, and Records is left unchanged.
            var orderedIndex = Records.OrderByDescending(p => p.Index);

            var primaryKeys = orderedIndex.Select(p => p.PrimaryKey);

            return primaryKeys.ToList();
        }
        public override List<long> GetAllPrimaryKeys()
        {
            // Sorting happens lazily: after two inserts with values 5 then 2, this sorts once and
            // returns the key of 2 before the key of 5.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            return Records.Select(p => p.PrimaryKey).ToList();
        }

        public override void SortIndex()
        {
            // OrderBy is stable, so records with equal index values keep their insertion order.
            Records = Records.OrderBy(p => p.Index).ToList();
        }

        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Callers get the live list, not a copy, so changes they make alter the index.
            return Records;
        }

        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            var records = Records.Where(p => EqualityComparer<TIndex>.Default.Equals(p.Index, indexValue));
            return records.ToList();
        }

        public override void Insert(long primaryKey, object indexValue)
        {
            var index = (TIndex) MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            var record = new SingleIndexRecord<T, TIndex>(this, primaryKey, index);

            IsDirty = true;
            NeedsSorted = true;

            // A duplicate is rejected only under the FAIL style; any other style appends it.
            if (Style == ConflictResolutionStyle.FAIL && Records.Contains(record))
            {
                var error = BaseIndex.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName);
                throw new NinjaDbProException(error, new object[0]);
            }
            else
            {
                Records.Add(record);
            }
        }

        public override void Update(long primaryKey, object indexValue)
        {
            var index = (TIndex)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            var record = Records.FirstOrDefault(p => p.PrimaryKey == primaryKey);

            if (record != null)
            {
                // Flags and the cached value change only when the index value really differs.
                if (!EqualityComparer<TIndex>.Default.Equals(record.Index, index))
                {
                    IsDirty = true;
                    NeedsSorted = true;

                    record.Index = index;
                    record.SetLazyValue(default(T));
                }
            }
            else
            {
                // An unknown primary key is added like an insert, but without the FAIL duplicate
                // check.
                record = new SingleIndexRecord<T, TIndex>(this, primaryKey, index);
                Records.Add(record);
                IsDirty = true;
                NeedsSorted = true;
            }
        }
    }
}

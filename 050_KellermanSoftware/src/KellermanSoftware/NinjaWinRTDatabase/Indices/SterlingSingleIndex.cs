/*
 * Keeps a flat list of records, each pairing a primary key with one index value, and answers
 * lookups by scanning that list with the default equality comparer for TIndex. Incoming untyped
 * values are converted to TIndex through ReflectionCache.ConvertValue before they are stored or
 * compared. Insert, Update and Delete change the list and set the inherited IsDirty and
 * NeedsSorted flags. The whole list can also be rebuilt from a key-to-value dictionary, and any
 * lazily loaded values cached on the records can be cleared on request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// An index that has just one value
    /// </summary>
    /// <typeparam name="T"></typeparam>
    /// <typeparam name="TIndex"></typeparam>
    public class SterlingSingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        /// <summary>
        /// The index records
        /// </summary>
        protected List<SingleIndexRecord<T, TIndex>> Records { get; set; }

        /// <summary>
        /// Sets records from a dictionary - used for serialization
        /// </summary>
        public override Dictionary<long, TIndex> SerializedDictionary
        {
            set
            {
                // Each dictionary entry becomes one record owned by this index, so there is one
                // record per primary key; the assignment replaces the list rather than merging
                // into it, and it leaves the flags untouched.
                var list = value.Select(x => new SingleIndexRecord<T, TIndex>(this, x.Key, x.Value));
                Records = list.ToList<SingleIndexRecord<T, TIndex>>();
            }
        }

        /// <summary>
        /// Default ctor
        /// </summary>
        public SterlingSingleIndex()
        {
            Records = new List<SingleIndexRecord<T, TIndex>>();
        }

        /// <summary>
        /// Clears lazy loaded objects
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var record in Records)
            {
                record.SetLazyValue(null);
            }
        }

        /// <summary>
        /// Clears the indices
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An emptied list has nothing to order, so sorting is switched off while the dirty
            // flag is still raised.
            NeedsSorted = false;
            Records.Clear();
        }

        /// <summary>
        /// Deletes
        /// </summary>
        /// <param name="primaryKey"></param>
        public override void Delete(long primaryKey)
        {
            // Only the first record with this key is removed; IsDirty changes only on an actual
            // removal, but NeedsSorted is set even when no record matched.
            var record = Records.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            if (record != null)
            {
                Records.Remove(record);
                IsDirty = true;
            }
            NeedsSorted = true;
        }

        /// <summary>
        /// Lists primary keys
        /// </summary>
        /// <param name="indexValue"></param>
        /// <returns></returns>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            TIndex index = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));

            // Several records can share one index value, so this returns every matching key; an
            // empty list means no match.
            var list =
                Records.Where(x => EqualityComparer<TIndex>.Default.Equals(x.Index, index))
                    .Select(y => y.PrimaryKey);

            return list.ToList<long>();
        }


        /// <summary>
        /// Queries
        /// </summary>
        /// <returns></returns>
        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Returns the stored list itself, not a copy, so callers see later changes and any
            // edits they make reach the index.
            return Records;
        }

        /// <summary>
        /// List matching indexes
        /// </summary>
        /// <param name="indexValue"></param>
        /// <returns></returns>
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            var records = Records.Where(y => EqualityComparer<TIndex>.Default.Equals(y.Index, indexValue));
            return records.ToList<SingleIndexRecord<T, TIndex>>();
        }

        /// <summary>
        /// Inserts an index
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        public override void Insert(long primaryKey, object indexValue)
        {
            TIndex index = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            SingleIndexRecord<T, TIndex> record = new SingleIndexRecord<T, TIndex>(this, primaryKey, index);

            IsDirty = true;
            // Both flags are set before the uniqueness check, so they remain set when that check
            // throws.
            NeedsSorted = true;

            // Duplicate detection depends on how the record type defines equality for Contains;
            // non-unique indexes skip the check and accept repeated values.
            if (Style == IndexUniquenessStyle.Unique && Records.Contains(record))
            {
                var message = BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName);
                throw new NinjaDbProException(message);
            }

            Records.Add(record);
        }

        /// <summary>
        /// Updates 
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        public override void Update(long primaryKey, object indexValue)
        {
            TIndex index = (TIndex)ReflectionCache.ConvertValue(indexValue, typeof(object), typeof(TIndex));
            var record = Records.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            // Update also works as an insert: an unknown primary key gets a new record, and no
            // uniqueness check is made on that path.
            if (record == null)
            {
                record = new SingleIndexRecord<T, TIndex>(this, primaryKey, index);
                Records.Add(record);
                IsDirty = true;
                NeedsSorted = true;
            }
            else
            {
                // An unchanged value returns early, so the flags and the cached lazy value are
                // kept.
                if (EqualityComparer<TIndex>.Default.Equals(record.Index, index)) return;

                IsDirty = true;
                NeedsSorted = true;
                record.Index = index;
                // The cached object no longer matches the new index value, so it is dropped.
                record.SetLazyValue(null);
            }
        }
    }
}

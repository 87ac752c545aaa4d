/*
 * Keeps a single-column index as an unkeyed list of records, each pairing a primary key with a
 * value converted to TIndex by Common.ChangeType. Every lookup scans the whole list using
 * Common.Compare, and ordering uses TIndex's default comparer. Inserts and updates set IsDirty and
 * NeedsSorted. GetAllPrimaryKeys then sorts on its next call and clears the flag, so sorting is
 * deferred until keys are read in order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A single column index on a class.
    /// </summary>
    public class SterlingSingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        protected List<SingleIndexRecord<T, TIndex>> Records = new List<SingleIndexRecord<T, TIndex>>();

        /// <summary>
        /// The getter throws if two records share a primary key. The setter rebuilds the list from
        /// the map and leaves both flags unchanged.
        /// </summary>
        public override Dictionary<long, TIndex> SerializedDictionary
        {
            get { return Records.ToDictionary(item => item.PrimaryKey, item => item.Index); }

            set
            {
                Records = new List<SingleIndexRecord<T, TIndex>>(value.Count);
                foreach (var item in value.Select(item => new SingleIndexRecord<T, TIndex>(this, item.Key, item.Value)))
                {
                    Records.Add(item);
                }
            }
        }

        /// <summary>
        /// Remove all lazy loaded values
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var nonUniqueItem in Records)
            {
                nonUniqueItem.LazyValue = default;
            }
        }

        /// <summary>
        /// NeedsSorted goes false because an empty list is already ordered.
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            NeedsSorted = false;
            Records.Clear();
        }

        /// <summary>
        /// Removes the first record with this key, and a missing key leaves both flags untouched.
        /// </summary>
        public override void Delete(long primaryKey)
        {
            var nonUniqueItem = Records.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            if (nonUniqueItem != null)
            {
                Records.Remove(nonUniqueItem);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        /// Converts the lookup value to TIndex first, so it is compared in the same type as the
        /// stored values.
        /// </summary>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            //Convert the index back to its type
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

            return Records.Where(nonUniqueItem => Common.Compare(nonUniqueItem.Index, typeIndex)).Select(nonUniqueItem => nonUniqueItem.PrimaryKey).ToList();
        }

        /// <summary>
        /// Orders a copy descending and leaves the stored list and NeedsSorted unchanged.
        /// </summary>
        public override List<long> GetAllPrimaryKeysDescending()
        {
            return Records.OrderByDescending(o => o.Index).Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        /// <summary>
        /// Sorts only when a change has left NeedsSorted set, so repeated reads reuse the ordered
        /// list.
        /// </summary>
        public override List<long> GetAllPrimaryKeys()
        {
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            return Records.Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        public override void SortIndex()
        {
            Records = Records.OrderBy(o => o.Index).ToList();
        }

        /// <summary>
        /// Returns the live list, not a copy.
        /// </summary>
        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            return Records;
        }

        /// <summary>
        /// Scans every record and returns an empty list when nothing matches.
        /// </summary>
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            return Records.Where(o => Common.Compare(o.Index, indexValue)).ToList();
        }

        /// <summary>
        /// Under SingleIndex style, a duplicate is found through List.Contains on the new record,
        /// so detection depends on how SingleIndexRecord defines equality.
        /// </summary>
        public override void Insert(long primaryKey, object indexValue)
        {
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

            var newIndexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typeIndex);

            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.SingleIndex)
            {
                if (Records.Contains(newIndexRecord))
                {
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName));
                }
            }

            Records.Add(newIndexRecord);
        }

        /// <summary>
        /// Adds a record when the key is absent. Otherwise it rewrites the value only if
        /// Common.Compare reports a change, resets LazyValue and marks the list for re-sorting. No
        /// uniqueness check is made here.
        /// </summary>
        public override void Update(long primaryKey, object indexValue)
        {
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

            var indexRecord = Records.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            if (indexRecord == null)
            {//primary key doesn't exist
                indexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typeIndex);
                Records.Add(indexRecord);
                IsDirty = true;
                NeedsSorted = true;
            }
            else
            {
                if (Common.Compare(indexRecord.Index, typeIndex) == false)
                {
                    IsDirty = true;
                    NeedsSorted = true;
                    indexRecord.Index = typeIndex;
                    indexRecord.LazyValue = default;
                }
            }
        }
    }
}

/*
 * Keeps a single-column index for records of T as a list of records, each pairing a primary key
 * with one index value of type TIndex. Incoming values are converted to TIndex with
 * Common.ChangeType and compared with Common.Compare, and each lookup scans the list. Insert,
 * Update and Delete mark the index dirty and out of order, and GetAllPrimaryKeys sorts on demand
 * through SortIndex when NeedsSorted is set. SerializedDictionary turns the list into primary key
 * to value pairs for storage and back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class SterlingSingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        #region Protected Members
        /// <summary>
        /// Holds every record, in insert order after changes until SortIndex orders them by Index.
        /// </summary>
        protected List<SingleIndexRecord<T, TIndex>> Records = new List<SingleIndexRecord<T, TIndex>>();
        #endregion

        #region Public Properties

        public override Dictionary<long, TIndex> SerializedDictionary
        {
            get
            {
                // ToDictionary throws if two records share a primary key.
                return Records.ToDictionary(x => x.PrimaryKey, x => x.Index);
            }
            set
            {
                Records = new List<SingleIndexRecord<T, TIndex>>(value.Count);
                // Loaded records keep the dictionary's enumeration order, and NeedsSorted is not
                // set here.
                foreach (var record in value.Select(x => new SingleIndexRecord<T, TIndex>(this, x.Key, x.Value)))
                {
                    Records.Add(record);
                }
            }
        }
        #endregion

        #region Constructor

        public SterlingSingleIndex()
        { }

        #endregion

        #region BaseSingleIndex<T, TIndex> Overrides
        /// <summary>
        ///     Set all values of T to default
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var record in Records)
            {
                // For a class type default(T) is null, so each cached object is dropped while the
                // key and index value stay.
                record.LazyValue = default(T);
            }
        }

        /// <summary>
        ///     Clear all records from the index
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            NeedsSorted = false;
            Records.Clear();
        }

        /// <summary>
        ///     Delete from the index
        /// </summary>
        /// <param name="primaryKey">Primary key/record number</param>
        public override void Delete(long primaryKey)
        {
            var record = Records.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            if (record != null)
            {
                Records.Remove(record);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        ///     Get primary key of T
        /// </summary>
        /// <param name="indexValue">Index value to search</param>
        /// <returns>List of values</returns>
        public override List<long> GetPrimaryKeys(Object indexValue)
        {
            TIndex serial = (TIndex)Common.ChangeType(indexValue, typeof(Object), typeof(TIndex));
            // Linear scan: every record that Common.Compare reports as equal is returned, so
            // several keys can come back.
            var temp = Records.Where(x => Common.Compare(x.Index, (TIndex)serial));
            return temp.Select(x => x.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Sorts a copy on each call, so the stored order and NeedsSorted are left alone.
            var sortedResult = Records.OrderByDescending(x => x.Index);
            return sortedResult.Select(x => x.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            // Sorting is deferred: several inserts cost one sort at the next read here, and
            // clearing the flag skips sorting until the next change.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            return Records.Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        ///     Sort the index so recent additions go in the correct order
        /// </summary>
        public override void SortIndex()
        {
            // Builds a new list, so a list returned earlier by Query keeps the old order.
            Records = Records.OrderBy(x => x.Index).ToList();
        }

        /// <summary>
        ///     Get index page
        /// </summary>
        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Returns the live list, not a copy, so a caller's changes alter the index.
            return Records;
        }

        /// <summary>
        ///     Get index page with an exact match
        /// </summary>
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            return Records.Where(x => Common.Compare(x.Index, indexValue)).ToList();
        }

        /// <summary>
        ///     Inserts a record to the end of the index
        /// </summary>
        public override void Insert(long primaryKey, Object indexValue)
        {
            TIndex x = (TIndex)Common.ChangeType(indexValue, typeof(Object), typeof(TIndex));
            var record = new SingleIndexRecord<T, TIndex>(this, primaryKey, (TIndex)x);
            IsDirty = true;
            NeedsSorted = true;

            

            // Duplicate detection rests on List.Contains, which uses the record type's Equals, so
            // what counts as a duplicate depends on that type.
            if (Style == IndexStyle.Unique && Records.Contains(record))
            {
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName), new object[0]);
            }

            Records.Add(record);
        }

        /// <summary>
        ///     Replaces an item in the index
        /// </summary>
        public override void Update(long primaryKey, Object indexValue)
        {
            var serial = (TIndex)Common.ChangeType(indexValue, typeof(Object), typeof(TIndex));
            var record = Records.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            // An update for an unknown key adds the record, so Update can also act as an insert.
            if(record == null)
            {
                record = new SingleIndexRecord<T, TIndex>(this, primaryKey, (TIndex)serial);
                Records.Add(record);
                IsDirty = true;
                NeedsSorted = true;
            }
            else if (!Common.Compare(record.Index, (TIndex)serial))
            {
                IsDirty = true;
                NeedsSorted = true;
                // The value changes in place, so the record keeps its list position until the next
                // sort; its cached object is cleared.
                record.Index = (TIndex)serial;
                record.LazyValue = default(T);
            }
            //else nothing is changed anyway, no need to do anything
        }
        #endregion
    }
}

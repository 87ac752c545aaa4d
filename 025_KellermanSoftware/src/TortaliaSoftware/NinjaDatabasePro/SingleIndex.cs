using System;
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A single column index on a class.
    /// </summary>
    public class SingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()  
    {
        /// <summary>
        /// Holds one record per index value and is used only when Style is SingleIndex, to reject
        /// duplicate values quickly.
        /// </summary>
        protected Dictionary<TIndex, SingleIndexRecord<T, TIndex>> UniqueItems =
            new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>();

        /// <summary>
        /// Holds every record whatever the style; sorting, key lists and serialization all read
        /// this list.
        /// </summary>
        protected List<SingleIndexRecord<T, TIndex>> NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>();

        public override Dictionary<long, TIndex> SerializedDictionary
        {
            // Serialization keys by primary key, so two entries with the same primary key would
            // make ToDictionary throw.
            get { return NonUniqueItems.ToDictionary(item => item.PrimaryKey, item => item.Index); }

            set
            {
                NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>(value.Count);
                if (Style == IndexStyle.SingleIndex)
                {
                    // The unique map is rebuilt only for unique indexes; for other styles it keeps
                    // whatever it held before.
                    UniqueItems = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>(value.Count);
                }


                foreach (var item in value.Select(item => new SingleIndexRecord<T, TIndex>(this, item.Key, item.Value)))
                {
                    NonUniqueItems.Add(item);

                    if (Style == IndexStyle.SingleIndex && item.Index != null)
                    {
                        // Dictionary.Add throws if the stored data repeats an index value, so a
                        // unique index cannot load with duplicates.
                        UniqueItems.Add(item.Index, item);
                    }
                }
            }
        }

        /// <summary>
        /// Remove all lazy loaded values
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var nonUniqueItem in NonUniqueItems)
            {
                // Cached values are dropped so the next read loads the record again.
                nonUniqueItem.LazyValue = default;
            }
        }

        /// <summary>
        /// Clear the index
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An empty index is already in order, so no sort is pending.
            NeedsSorted = false;
            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }

        /// <summary>
        /// Insert a record into the index
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        public override void Insert(long primaryKey, object indexValue)
        {
            var typeIndex = (TIndex) Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

            var newIndexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typeIndex);
            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.SingleIndex && typeIndex != null)
            {
                // The unique check runs before either collection is changed, so a rejected insert
                // leaves both collections as they were.
                if (UniqueItems.ContainsKey(typeIndex))
                {
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName));
                }

                UniqueItems.Add(typeIndex, newIndexRecord);
            }

            NonUniqueItems.Add(newIndexRecord);
        }

        /// <summary>
        /// Update an index value
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        public override void Update(long primaryKey, object indexValue)
        {
            if (Style == IndexStyle.SingleIndex)
            {
                // The unique map is updated first so a clash throws before the record list is
                // touched.
                UpdateUniqueIndex(primaryKey, indexValue);
            }

            UpdateIndexRecords(primaryKey, indexValue);
        }

        /// <summary>
        /// Update the unique index
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        private void UpdateUniqueIndex(long primaryKey, object indexValue)
        {
            // Converts the incoming value to the index type so dictionary lookups use the same key
            // type as stored entries.
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));

            //Requested index doesn't exist for any record
            if (typeIndex == null || !UniqueItems.ContainsKey(typeIndex))
            {
                var containsPrimaryKey = false;
                TIndex oldIndexValue = default;

                //Find the primary key
                foreach (var item in UniqueItems)
                {
                    // The unique map is keyed by value, so finding a record's old value means
                    // scanning every entry for its primary key.
                    if (item.Value.PrimaryKey == primaryKey)
                    {
                        //Found primary key prepare to delete
                        containsPrimaryKey = true;
                        oldIndexValue = item.Key;
                        break;
                    }
                }

                //Delete item
                if (containsPrimaryKey)
                {
                    // The old value entry must go before the new one is added, or the record would
                    // occupy two slots in the unique map.
                    UniqueItems.Remove(oldIndexValue);
                }

                //Insert new item
                var newIndexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typeIndex);
                if (typeIndex != null)
                    UniqueItems.Add(typeIndex, newIndexRecord);
                IsDirty = true;
            }
            else
            {
                //Check if this is an update
                if (UniqueItems[typeIndex].PrimaryKey == primaryKey)
                {
                    return;
                }

                //Indicate attempt to insert another object for the unique index
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue.ToString(), primaryKey, ClassName, IndexName));
            }
        }

        /// <summary>
        /// Update the regular index
        /// </summary>
        /// <param name="primaryKey"></param>
        /// <param name="indexValue"></param>
        private void UpdateIndexRecords(long primaryKey, object indexValue)
        {
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));
            var indexRecord = NonUniqueItems.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            if (indexRecord == null)
            {
                //primary key doesn't exist
                indexRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, typeIndex);
                NonUniqueItems.Add(indexRecord);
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
                    // The cached object no longer matches the new index value, so it is cleared.
                    indexRecord.LazyValue = default;
                }
            }
        }

        /// <summary>
        /// Removes a record from the index
        /// </summary>
        /// <param name="primaryKey"></param>
        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.SingleIndex)
            {
                // A linear scan, because the unique map is keyed by index value, not primary key.
                var containsPrimaryKey = UniqueItems.Any(o => o.Value.PrimaryKey == primaryKey);

                //Found locator
                if (containsPrimaryKey)
                {
                    var item = UniqueItems.First(o => o.Value.PrimaryKey == primaryKey);
                    UniqueItems.Remove(item.Key);
                    IsDirty = true;
                }
            }

            var nonUniqueItem = NonUniqueItems.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            //Found locator
            if (nonUniqueItem != null)
            {
                NonUniqueItems.Remove(nonUniqueItem);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Get a list of all primary keys in the index that match the index value.
        /// </summary>
        /// <returns></returns>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            //Convert the index back to its type
            var typeIndex = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));
            // Compares through Common.Compare instead of the unique map so it works for every
            // style.
            return NonUniqueItems.Where(nonUniqueItem => Common.Compare(nonUniqueItem.Index, typeIndex)).Select(nonUniqueItem => nonUniqueItem.PrimaryKey).ToList();
        }

        /// <summary>
        /// Returns a list of all primary keys ordered descending by index value
        /// </summary>
        /// <returns></returns>
        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Sorts a copy on each call and leaves the stored order and NeedsSorted unchanged.
            return NonUniqueItems.OrderByDescending(o => o.Index).Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        /// <summary>
        /// Get all primary keys
        /// </summary>
        /// <returns></returns>
        public override List<long> GetAllPrimaryKeys()
        {
            // Sorting is deferred until keys are asked for, so many inserts cost one sort.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            return NonUniqueItems.Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        /// <summary>
        /// Sort the index.
        /// </summary>
        public override void SortIndex()
        {
            // OrderBy is stable, so records with equal index values keep their insertion order.
            NonUniqueItems = NonUniqueItems.OrderBy(o => o.Index).ToList();
        }

        /// <summary>
        /// Returns the records in the index.
        /// </summary>
        /// <returns></returns>
        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // Returns the live list, not a copy; changes by the caller alter the index itself.
            return NonUniqueItems;
        }

        /// <summary>
        /// Returns a list of index values that are an exact match.
        /// </summary>
        /// <returns></returns>
        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            var pkList = new List<SingleIndexRecord<T, TIndex>>();

            if (Style == IndexStyle.SingleIndex && indexValue != null)
            {
                // A unique index has at most one match, so the result holds zero or one record.
                if (UniqueItems.ContainsKey(indexValue))
                {
                    pkList.Add(UniqueItems[indexValue]);
                }

            }
            else
            {
                pkList.AddRange(NonUniqueItems.Where(o => Common.Compare(o.Index, indexValue)));
            }

            return pkList;
        }
    }
}

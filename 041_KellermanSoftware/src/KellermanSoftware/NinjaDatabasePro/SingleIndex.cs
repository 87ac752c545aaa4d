   using System;
   using System.Collections.Generic;
   using System.Linq;
   using System.Xml.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An index consisting of one key
    /// </summary>
    /// <typeparam name="T">Class to index</typeparam>
    /// <typeparam name="TIndex">Index type</typeparam>
    public class SingleIndex<T, TIndex> : BaseSingleIndex<T, TIndex> where T : class, new()
    {
        /// <summary>
        /// Holds one entry per indexed value and is filled only when Style is Unique. It gives
        /// constant-time lookup for uniqueness checks and exact matches. A null value can't be a
        /// dictionary key, so null entries stand in NonUniqueItems alone and are not checked for
        /// uniqueness.
        /// </summary>
        protected Dictionary<TIndex, SingleIndexRecord<T, TIndex>> UniqueItems = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>();
        /// <summary>
        /// Holds one record per primary key in every style, so it is the full record list that
        /// queries, sorting and serialization read.
        /// </summary>
        protected List<SingleIndexRecord<T, TIndex>> NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>();

        public override Dictionary<long, TIndex> SerializedDictionary
        {
            get
            {
                // ToDictionary throws on a duplicate primary key, so each primary key must appear
                // at most once in NonUniqueItems.
                return NonUniqueItems.ToDictionary(x => x.PrimaryKey, x => x.Index);
            }
            set
            {
                // Both lists are rebuilt from the serialized pairs. The dictionary is replaced
                // only for a unique index, which leaves it empty otherwise.
                NonUniqueItems = new List<SingleIndexRecord<T, TIndex>>(value.Count);

                if (Style == IndexStyle.Unique)
                    UniqueItems = new Dictionary<TIndex, SingleIndexRecord<T, TIndex>>(value.Count);

                // Each item becomes one shared record placed in both collections, so a later
                // change to its Index or LazyValue is seen through either collection.
                foreach (var item in value.Select(x => new SingleIndexRecord<T, TIndex>(this, x.Key, x.Value)))
                {
                    NonUniqueItems.Add(item);

                    if (Style == IndexStyle.Unique && item.Index != null)
                        UniqueItems.Add(item.Index, item);
                }
            }
        }

        /// <summary>
        /// Clears all the lazy loaded values in the index.  You should only need to do this when you are using Lazy Load Objects
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (SingleIndexRecord<T, TIndex> record in NonUniqueItems)
            {
                record.LazyValue = null;
            }
        }

        /// <summary>
        /// Clears the index
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An empty list is already in order, so no sort is owed.
            NeedsSorted = false;
            UniqueItems.Clear();
            NonUniqueItems.Clear();			
        }

        /// <summary>
        /// Inserts a new record into the index
        /// </summary>
        /// <param name="primaryKey">The primary key to insert</param>
        /// <param name="indexValue">The index value.  Can be null.</param>
        public override void Insert(long primaryKey, object indexValue)
        {
            // A value is converted to TIndex before the uniqueness check, so values that differ
            // only in runtime type can collide after conversion.
            TIndex newIndex = (TIndex)(Common.ChangeType(indexValue, typeof(object), typeof(TIndex)));
            var newRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, newIndex);
            IsDirty = true;
            NeedsSorted = true;

            if (Style == IndexStyle.Unique && newIndex != null)
            {
                // The check runs before anything is added, so a violation leaves both collections
                // unchanged. Only IsDirty and NeedsSorted have been set by then.
                if (UniqueItems.ContainsKey(newIndex))
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValue, primaryKey, ClassName, IndexName));

                UniqueItems.Add(newIndex, newRecord);
            }

            // The record is appended without a check for an existing entry with the same primary
            // key. A second Insert for that key leaves two records, and serialization then fails.
            NonUniqueItems.Add(newRecord);
        }

        /// <summary>
        /// Updates an existing record
        /// </summary>
        /// <param name="primaryKey">The primary key to update</param>
        /// <param name="indexValue">The new index value</param>
        public override void Update(long primaryKey, object indexValue)
        {
            //Adds if it doesn't exist, replaces if it does exist
            if (Style == IndexStyle.Unique)
                ReplaceUnique(primaryKey, indexValue);

            // This runs for every style, so both collections end up holding the record for this
            // primary key.
            ReplaceNonUnique(primaryKey, indexValue);
            
        }
        private void ReplaceUnique(long primaryKey, object indexValue)
        {
            TIndex newIndex = (TIndex)(Common.ChangeType(indexValue, typeof(object),typeof(TIndex)));

            //Already changed?
            if (newIndex != null && UniqueItems.ContainsKey(newIndex))
            {
                // If the key already holds this value, nothing changes. If another key holds it,
                // the update is refused before either collection is touched.
                if (UniqueItems[newIndex].PrimaryKey == primaryKey)
                    return;
                else
                {
                    string message = Common.BuildUniqueIndexViolationMessage(indexValue.ToString(), primaryKey, ClassName, IndexName);
                    throw new NinjaDbProException(message);
                }
            }

            //Still could be in here on a different key
            //remove it in this case
            bool hasResult = false;
            TIndex existingIndex = default(TIndex);
            // This linear scan finds the value this key held before, so the old entry can be
            // dropped instead of being left behind as a stale second entry.
            foreach (var result in UniqueItems)
            {
                if (result.Value.PrimaryKey == primaryKey)
                {
                    hasResult = true;
                    existingIndex = result.Key;
                    break;
                }
            }

            if (hasResult)
                UniqueItems.Remove(existingIndex);

            //Now we can freely add it
            var newRecord = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            // The list record for this key is reused, or created and added to the list, so the
            // dictionary and the list hold the same record object for this key.
            if (newRecord == null)
            {
                newRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, newIndex);
                NonUniqueItems.Add(newRecord);
                NeedsSorted = true;
            }
            if (newIndex != null)
                UniqueItems.Add(newIndex, newRecord);
            IsDirty = true;
        }

        private void ReplaceNonUnique(long primaryKey, object indexValue)
        {
            TIndex newIndex = (TIndex)(Common.ChangeType(indexValue, typeof(object), typeof(TIndex)));

            //Is the item there?
            var existingObject = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);


            //No item found, simple insert
            if (!(existingObject is SingleIndexRecord<T, TIndex>))
            {
                var newRecord = new SingleIndexRecord<T, TIndex>(this, primaryKey, newIndex);
                NonUniqueItems.Add(newRecord);
                IsDirty = true;
                NeedsSorted = true;
                return;
            }

            //If the newIndex and same existingIndex we don't need to update anything
            if (Common.Compare(existingObject.Index, newIndex))
            {
                return;
            }
            else //Different, change the item
            {
                IsDirty = true;
                NeedsSorted = true;
                existingObject.Index = newIndex;
                existingObject.LazyValue = null;
            }
        }

        /// <summary>
        /// Deletes a record from the index
        /// </summary>
        /// <param name="primaryKey">The primary key to delete</param>
        public override void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.Any(x => x.Value.PrimaryKey == primaryKey))
                {
                    // The dictionary is keyed by value, so finding the key to remove takes a scan
                    // over the primary keys.
                    var item = UniqueItems.First(x => x.Value.PrimaryKey == primaryKey).Key;
                    UniqueItems.Remove(item);
                    IsDirty = true;
                }
            }

            var nonUniqueItem = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);

            // A primary key that is not present is ignored silently rather than treated as an
            // error.
            if (((SingleIndexRecord<T,TIndex>)nonUniqueItem) != null)
            {
                NonUniqueItems.Remove(nonUniqueItem as SingleIndexRecord<T,TIndex>);
                IsDirty = true;
            }
        }

        /// <summary>
        /// Returns the primary keys for the given index value
        /// </summary>
        /// <param name="indexValue">The value of the index, typically an indexed property</param>
        /// <returns>The primary key</returns>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            TIndex indexVal = (TIndex)Common.ChangeType(indexValue, typeof(object), typeof(TIndex));
            return NonUniqueItems.Where(x => Common.Compare(x.Index, indexVal)).Select(x => x.PrimaryKey).ToList();
        }

        public override List<SingleIndexRecord<T, TIndex>> Query()
        {
            // This returns the live list, not a copy. Callers that change it change the index.
            return NonUniqueItems;
        }

        public override List<SingleIndexRecord<T, TIndex>> GetIndexRecordExactMatch(TIndex indexValue)
        {
            List<SingleIndexRecord<T, TIndex>> result = new List<SingleIndexRecord<T, TIndex>>();

            // A unique index answers from the dictionary in constant time. Other styles, and a null
            // value, scan the list and use Common.Compare instead of dictionary equality.
            if (Style == IndexStyle.Unique && indexValue != null)
            {
                if (UniqueItems.ContainsKey(indexValue))
                {
                    result.Add(UniqueItems[indexValue]);
                }
            }
            else
                result.AddRange(NonUniqueItems.Where(x => Common.Compare(x.Index, indexValue)));

            return result;
        }

        /// <summary>
        /// Returns all the primary keys in descending order
        /// </summary>
        /// <returns>A list of all the index values</returns>
        public override List<long> GetAllPrimaryKeysDescending()
        {
            // This sorts a fresh sequence each call and does not consult or clear NeedsSorted.
			return NonUniqueItems.OrderByDescending(x => x.Index).Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        /// Returns all the primary keys in acending order
        /// </summary>
        /// <returns>A list of all the index values</returns>
        public override List<long> GetAllPrimaryKeys()
        {
            // Sorting happens lazily and only after a change has marked the list out of order.
            // Repeated calls then return without re-sorting.
            if (NeedsSorted)
            {
                SortIndex();
                NeedsSorted = false;
            }

            return (NonUniqueItems.Select(x => x.PrimaryKey).ToList());
        }

        /// <summary>
        /// Sorts the objects in the index
        /// </summary>
        public override void SortIndex()
        {
            // OrderBy is a stable sort, so primary keys with equal index values keep their
            // insertion order.
            NonUniqueItems = NonUniqueItems.OrderBy(x => x.Index).ToList();
        }
    }
	}

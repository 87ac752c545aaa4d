/*
 * Keeps a multi-column index as a flat list of records. Each record pairs a primary key with its
 * column values, serialized into one string by ObjectArrayStringSerializer. Insert, Update and
 * GetIndexRecordExactMatch all serialize values the same way, so matching and uniqueness come down
 * to plain string comparison. Changes set IsDirty, and also NeedsSorted where the order may
 * change. SortIndex then reorders the list by the serialized string.
 */
using System.Collections.Generic;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A multiple column index on a class.
    /// </summary>
    public class SterlingCompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()  
    {
        protected List<CompositeIndexRecord<T>> Records = new List<CompositeIndexRecord<T>>();

        /// <summary>
        /// The getter maps each primary key to its serialized index, and ToDictionary throws if two
        /// records share a primary key. The setter replaces the whole list and leaves IsDirty and
        /// NeedsSorted unchanged.
        /// </summary>
        public override Dictionary<long, string> SerializedDictionary
        {
            get { return Records.ToDictionary(item => item.PrimaryKey, item => item.Index); }

            set
            {
                Records = new List<CompositeIndexRecord<T>>(value.Count);
                foreach (var item in value.Select(item => new CompositeIndexRecord<T>(this, item.Key, item.Value)))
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
        /// NeedsSorted goes false because an empty list is already in order, while IsDirty records
        /// that the contents changed.
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            NeedsSorted = false;
            Records.Clear();
        }

        /// <summary>
        /// Removes only the first record with this key, and a missing key changes nothing.
        /// NeedsSorted stays as it is because removing one element keeps the rest in order.
        /// </summary>
        public override void Delete(long primaryKey)
        {
            var nonUniqueItem = Records.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            if (nonUniqueItem != null)
            {
                Records.Remove(nonUniqueItem);
                IsDirty = true;
            }
        }

        /// <summary>
        /// The lookup value is converted to string and compared with each record's serialized
        /// index. Every matching key is returned, in current list order.
        /// </summary>
        public override List<long> GetPrimaryKeys(object indexValue)
        {
            //Convert the index back to its type
            var serializedIndex = (string)Common.ChangeType(indexValue, typeof(object), typeof(string));
            return Records.Where(nonUniqueItem => Common.Compare(nonUniqueItem.Index, serializedIndex)).Select(nonUniqueItem => nonUniqueItem.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Orders a copy by the serialized string, not by the separate column values. The
            // stored list is not reordered.
            return Records.OrderByDescending(o => o.Index).Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        /// <summary>
        /// NeedsSorted is not checked here, so keys come back in whatever order Insert, Update and
        /// SortIndex left the list.
        /// </summary>
        public override List<long> GetAllPrimaryKeys()
        {
            return Records.Select(indexRecord => indexRecord.PrimaryKey).ToList();
        }

        /// <summary>
        /// Replaces the list with a new sorted one, but does not clear NeedsSorted itself.
        /// </summary>
        public override void SortIndex()
        {
            Records = Records.OrderBy(o => o.Index).ToList();
        }

        /// <summary>
        /// Returns the live list, so a caller changing it alters the index without setting IsDirty.
        /// </summary>
        public override List<CompositeIndexRecord<T>> Query()
        {
            return Records;
        }

        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            var serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);
            return Records.Where(o => Common.Compare(o.Index, serializedValue)).ToList();
        }

        /// <summary>
        /// Under SingleIndex style, any record already holding the same serialized string blocks
        /// the insert, even one with the same primary key. Otherwise the private overload appends
        /// the record.
        /// </summary>
        public override void Insert(long primaryKey, List<object> indexValues)
        {
            var indexValue = ObjectArrayStringSerializer.Serialize(indexValues);

            if (Style == IndexStyle.SingleIndex)
            {
                if (Records.Any(o => o.Index == indexValue))
                {
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
                }
            }

            Insert(primaryKey, indexValue);
        }

        /// <summary>
        /// Appends with no uniqueness check, and the list stays unsorted until SortIndex runs.
        /// </summary>
        private void Insert(long primaryKey, string indexValue)
        {
            var newIndexRecord = new CompositeIndexRecord<T>(this, primaryKey, indexValue);

            IsDirty = true;
            NeedsSorted = true;

            Records.Add(newIndexRecord);
        }

        /// <summary>
        /// The uniqueness check skips this key's own record, so saving unchanged values succeeds.
        /// For example, if key 3 holds the values, Update(3, same) passes while Update(4, same)
        /// throws. A missing key gets a new record. An existing record is rewritten only when the
        /// string differs, and LazyValue is reset along with it.
        /// </summary>
        public override void Update(long primaryKey, List<object> indexValues)
        {
            var serializedValue = ObjectArrayStringSerializer.Serialize(indexValues);

            if (Style == IndexStyle.SingleIndex && Records.Any(o => o.PrimaryKey != primaryKey && o.Index == serializedValue))
            {
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
            }

            var indexRecord = Records.FirstOrDefault(o => o.PrimaryKey == primaryKey);

            if (indexRecord == null)
            {//primary key doesn't exist
                indexRecord = new CompositeIndexRecord<T>(this, primaryKey, serializedValue);
                Records.Add(indexRecord);
                IsDirty = true;
                NeedsSorted = true;
            }
            else
            {
                if (indexRecord.Index != serializedValue)
                {
                    IsDirty = true;
                    NeedsSorted = true;
                    indexRecord.Index = serializedValue;
                    indexRecord.LazyValue = default;
                }
            }
        }
    }
}

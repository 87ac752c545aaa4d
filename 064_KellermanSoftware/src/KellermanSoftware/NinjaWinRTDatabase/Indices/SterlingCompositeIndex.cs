/*
 * Keeps a composite index as an in-memory list of records, each pairing a primary key with its
 * index values serialized into one string, so every lookup, sort and uniqueness check is a plain
 * string comparison. Insert and Update serialize the value list first, reject duplicates under a
 * unique style, then add or change records through InternalInsert. Changes raise IsDirty and
 * NeedsSorted. The SerializedDictionary property converts the records to and from a key-to-string
 * map.
 */
using System.Collections.Generic;
using System.Linq;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public class SterlingCompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        protected List<CompositeIndexRecord<T>> Records { get; set; }

        public SterlingCompositeIndex()
        {
            Records = new List<CompositeIndexRecord<T>>();
        }

        /// <summary>
        /// Reading builds a map from primary key to serialized string. Writing replaces the whole
        /// record list with fresh records whose lazily loaded values are empty.
        /// </summary>
        public override Dictionary<long, string> SerializedDictionary
        {
            get { return Records.ToDictionary(p => p.PrimaryKey, s => s.GetIndexString()); }
            set { Records = value.Select(kvp => new CompositeIndexRecord<T>(this, kvp.Key, kvp.Value)).ToList(); }
        }

        public override void ClearLazyLoadedValues()
        {
            foreach (var rec in Records)
            {
                // Dropping the cached object makes the record load it again on next use.
                rec.SetLoadedValue(null);
            }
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
            // Only the first record with this key is removed, and IsDirty is raised only when one
            // is found.
            var existing = (from rec in Records where rec.PrimaryKey == primaryKey select rec).FirstOrDefault();
            if (existing != null)
            {
                Records.Remove(existing);
                IsDirty = true;
            }
        }

        public override List<long> GetPrimaryKeys(object indexValue)
        {

            // A record matches only when the converted string equals its whole serialized index
            // string.
            var strValue = (string)MetadataCache.ConvertValue(indexValue, typeof(object), typeof(string));
            var selected = from rec in Records
                where rec.GetIndexString() == strValue
                select rec.PrimaryKey;


            return selected.ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Order follows string comparison of the serialized form, not of the typed values.
            var selected = Records.OrderByDescending(p => p.GetIndexString()).Select(p => p.PrimaryKey);
            return selected.ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            return Records.Select(p => p.PrimaryKey).ToList();
        }

        public override void SortIndex()
        {
            Records = Records.OrderBy(p => p.GetIndexString()).ToList();
        }

        public override List<CompositeIndexRecord<T>> Query()
        {
            // Returns the live list, so changes made by the caller affect the index itself.
            return Records;
        }

        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            var serializedList = ObjectArrayStringSerializer.Serialize(indexValues);
            return Records.Where(p => p.GetIndexString() == serializedList).ToList();
        }

        public override void Insert(long primaryKey, List<object> indexValues)
        {
            var serialized = ObjectArrayStringSerializer.Serialize(indexValues);


            // Uniqueness is checked on insert and on update, so no two records share the same
            // string.
            if (Style == IndexStyle.Unique && Records.Any(p => p.GetIndexString() == serialized))
            {
                var message = BaseIndex.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName);
                throw new NinjaDbProException(message);
            }

            InternalInsert(primaryKey, serialized);
        }


        public override void Update(long primaryKey, List<object> indexValues)
        {
            var serialized = ObjectArrayStringSerializer.Serialize(indexValues);


            // The record's own key is excluded, so saving an unchanged value does not count as a
            // clash.
            if (Style == IndexStyle.Unique && Records.Any(p => p.PrimaryKey != primaryKey && p.GetIndexString() == serialized))
            {
                var message = BaseIndex.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName);
                throw new NinjaDbProException(message);
            }

            var localRecord = Records.FirstOrDefault(p => p.PrimaryKey == primaryKey);

            if (localRecord != null)
            {
                //Update for null or changed value
                if (localRecord.GetIndexString() != serialized)
                {
                    IsDirty = true;
                    NeedsSorted = true;
                    // The string is replaced in place and the cached object is cleared, so a later
                    // read loads it again.
                    localRecord.SetIndexString(serialized);
                    localRecord.SetLoadedValue(null);
                }

                return;
            }


            // A key that is not present yet is inserted after the uniqueness check above.
            InternalInsert(primaryKey, serialized);

        }

        /// <summary>
        /// Adds without checking for duplicates, so callers run the uniqueness check first.
        /// </summary>
        private void InternalInsert(long primaryKey, string serialized)
        {
            //Doesn't exist yet, insert
            Records.Add(new CompositeIndexRecord<T>(this, primaryKey, serialized));
            IsDirty = true;
            NeedsSorted = true;
        }

    }
}

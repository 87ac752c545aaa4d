/*
 * Keeps a composite index for records of T, where each record's several index values are
 * serialized into one text key paired with the record's primary key. Every record lives in
 * NonUniqueItems, the list used for queries, sorting and persistence. When Style is Unique, the
 * same record objects are also keyed by their text in UniqueItems, so duplicates can be rejected
 * and exact matches found by one lookup. Insert, Update and Delete change both collections
 * together and set IsDirty and NeedsSorted, and SortIndex reorders the list by index text. The
 * SerializedDictionary setter rebuilds both collections from stored primary key to text pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    ///     Used to track an index
    /// </summary>
    /// <remarks>Index can be used by a class with multiple index columns.</remarks>
    public class CompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        #region Constructor

        public CompositeIndex()
        { }

        #endregion

        #region Protected Members

        /// <summary>
        /// Maps serialized index text to its record and is filled only when Style is Unique; it
        /// holds the same record instances as NonUniqueItems, so a cached lazy value is shared
        /// between them.
        /// </summary>
        protected Dictionary<string, CompositeIndexRecord<T>> UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>();

        /// <summary>
        /// Holds every record in either style, in insert order after changes until SortIndex orders
        /// it by index text.
        /// </summary>
        protected List<CompositeIndexRecord<T>> NonUniqueItems = new List<CompositeIndexRecord<T>>();

        #endregion

        #region Public Properties

        public override Dictionary<long, String> SerializedDictionary
        {
            get
            {
                // Persists the index as primary key to index text; ToDictionary throws if two
                // records share a primary key.
                return NonUniqueItems.ToDictionary(x => x.PrimaryKey, x => x.GetIndexText());
            }
            set
            {
                NonUniqueItems = new List<CompositeIndexRecord<T>>(value.Count);

                // Only Unique style needs the text lookup, so only then is the map rebuilt, sized
                // to the incoming count.
                if (Style == IndexStyle.Unique)
                {
                    UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>(value.Count);
                }

                foreach (var record in value.Select(x => new CompositeIndexRecord<T>(this, x.Key, x.Value)))
                {
                    NonUniqueItems.Add(record);
                    if (Style == IndexStyle.Unique)
                    {
                        // Dictionary.Add throws if two stored records carry the same index text,
                        // so a loaded unique index cannot hold duplicates.
                        UniqueItems.Add(record.GetIndexText(), record);
                    }
                }
            }
        }

        #endregion

        #region BaseCompositeIndex Overrides

        /// <summary>
        ///     Set all values of T to default
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var nonUnique in NonUniqueItems)
            {
                // For a class type default(T) is null, so each record's cached object is dropped
                // while its key and text stay.
                nonUnique.LazyValue = default(T);
            }
        }

        /// <summary>
        ///     Clear all records from the index
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An empty index has nothing to order, so no sort is left pending.
            NeedsSorted = false;

            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }

        /// <summary>
        ///     Inserts a record to the end of the index
        /// </summary>
        public override void Insert(long primaryKey, List<object> indexValues)
        {
            // The uniqueness check, the map key and the stored text all use this one serialized
            // string, so the index values are compared together as a unit.
            var serial = ObjectArrayStringSerializer.Serialize(indexValues);

            // The check runs before anything is changed, so a violation leaves both collections
            // untouched.
            if (Style == IndexStyle.Unique && UniqueItems.ContainsKey(serial as string))
            {
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName), new object[0]);
            }


            InsertHelper(primaryKey, serial as string);
        }

        private void InsertHelper(long key, string keyValue)
        {
            var record = new CompositeIndexRecord<T>(this, key, keyValue);
            IsDirty = true;
            // New records go at the end of the list, so it stays out of order until SortIndex
            // runs.
            NeedsSorted = true;

            if (Style == IndexStyle.Unique)
            {
                UniqueItems.Add(keyValue, record);
            }

            NonUniqueItems.Add(record);
        }

        /// <summary>
        ///     Replaces an item in the index
        /// </summary>
        public override void Update(long primaryKey, List<object> indexValues)
        {
            var serial = ObjectArrayStringSerializer.Serialize(indexValues);
            UpdateHelper(primaryKey, serial as string);
        }

        /// <summary>
        /// The order matters in Unique style: UpdateSpecial fills the text map first, and when the
        /// key is not yet in the list, UpdateSimple takes the record that UpdateSpecial just put in
        /// UniqueItems.
        /// </summary>
        private void UpdateHelper(long key, string keyValue)
        {
            if (Style == IndexStyle.Unique)
            {
                UpdateSpecial(key, keyValue);
            }

            UpdateSimple(key, keyValue);
        }

        private void UpdateSpecial(long key, string keyValue)
        {
            if (UniqueItems.ContainsKey(keyValue))
            {
                // The same text held by another primary key is a violation; held by this key it
                // means the map already agrees.
                if (UniqueItems[keyValue].PrimaryKey != key)
                {
                    throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(keyValue, key, ClassName, IndexName), new object[0]);
                }
            }
            else
            {
                var toRemoveKey = false;
                String toRemoveValue = null;

                // The map is keyed by text, so finding this primary key's entry needs a full scan;
                // its old text is removed before the new text is added.
                foreach (var item in UniqueItems)
                {
                    if (item.Value.PrimaryKey == key)
                    {
                        toRemoveKey = true;
                        toRemoveValue = item.Key;
                        break;
                    }
                }

                if (toRemoveKey)
                {
                    UniqueItems.Remove(toRemoveValue);
                }

                // A record not yet in the unique map is added here too, so an update can also act
                // as an insert. It reuses the NonUniqueItems record, so both share the lazy value.
                var record = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == key) ?? new CompositeIndexRecord<T>(this, key, keyValue);
                UniqueItems.Add(keyValue, record);
                IsDirty = true;
            }
        }

        private void UpdateSimple(long key, string keyValue)
        {
            // Example: key 5 moves from text A to B. The record is found and its text differs, so
            // it is changed in place and its cached object is cleared.
            var record = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == key);

            if(record == null)
            {
                // In Unique style, UpdateSpecial has already put a record under keyValue for this
                // key, so that record is reused rather than building a second one.
                record = Style == IndexStyle.Unique ? UniqueItems[keyValue] : new CompositeIndexRecord<T>(this, key, keyValue);
                NonUniqueItems.Add(record);
                IsDirty = true;
                NeedsSorted = true;
            }
            else if (record.GetIndexText() != keyValue)
            {
                IsDirty = true;
                NeedsSorted = true;
                record.SetIndexText(keyValue);
                record.LazyValue = default(T);
            }
            //else nothing is changed anyway, no need to do anything
        }

        /// <summary>
        ///     Delete from the index
        /// </summary>
        /// <param name="primaryKey">Primary key/record number</param>
        public override void Delete(long primaryKey)
        {
            //process unique items
            if (Style == IndexStyle.Unique  && UniqueItems.Any(x => x.Value.PrimaryKey == primaryKey))
            {
                // This repeats the Any scan to get the text key, because the map is keyed by text,
                // not by primary key.
                var key = UniqueItems.First(x => x.Value.PrimaryKey == primaryKey).Key;
                UniqueItems.Remove(key);
                IsDirty = true;
                NeedsSorted = true;
            }

            //process nonunique items
            var record = NonUniqueItems.FirstOrDefault(x => x.PrimaryKey == primaryKey);
            if (record != null)
            {
                NonUniqueItems.Remove(record);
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
            // The search value is converted to string and compared with each record's whole index
            // text in a linear scan. No dictionary lookup is used, even in Unique style.
            var serial = (string)Common.ChangeType(indexValue, typeof (Object), typeof (string));
            var temp = NonUniqueItems.Where(x => Common.Compare(x.GetIndexText(), serial));
            return temp.Select(x => x.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeysDescending()
        {
            // Sorts a copy on each call, whether or not SortIndex has run.
            var sortedResult = NonUniqueItems.OrderByDescending(x => x.GetIndexText());
            return sortedResult.Select(x => x.PrimaryKey).ToList();
        }

        public override List<long> GetAllPrimaryKeys()
        {
            // Keys come back in the current list order, which is sorted by text only if SortIndex
            // ran after the last change.
            return NonUniqueItems.Select(x => x.PrimaryKey).ToList();
        }

        /// <summary>
        ///     Sort the index so recent additions go in the correct order
        /// </summary>
        public override void SortIndex()
        {
            // Replaces the list with a new sorted one; UniqueItems still points to the same record
            // objects. NeedsSorted is not cleared here.
            NonUniqueItems = NonUniqueItems.OrderBy(x => x.GetIndexText()).ToList();
        }

        /// <summary>
        ///     Get index page
        /// </summary>
        public override List<CompositeIndexRecord<T>> Query()
        {
            // Returns the live list, not a copy, so a caller's changes alter the index; a later
            // SortIndex swaps in a new list.
            return NonUniqueItems;
        }

        /// <summary>
        ///     Get index page with an exact match
        /// </summary>
        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            List<CompositeIndexRecord<T>> matches = new List<CompositeIndexRecord<T>>();
            var serial = ObjectArrayStringSerializer.Serialize(indexValues);

            // Unique style answers with one dictionary lookup, giving at most one match; otherwise
            // every record with equal text is collected.
            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(serial as string))
                {
                    matches.Add(UniqueItems[serial as string]);
                }
            }
            else
            {
                matches.AddRange(NonUniqueItems.Where(x => x.GetIndexText() == (serial as string)));
            }

            return matches;
        }

        #endregion
    }
}

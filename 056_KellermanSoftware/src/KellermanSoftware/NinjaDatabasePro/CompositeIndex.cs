using System;
using System.Collections.Generic;
using System.Linq;
namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A composite index (multi-column)
    /// </summary>
    public class CompositeIndex<T> : BaseCompositeIndex<T> where T : class, new()
    {
        /// <summary>A dictionary of objects used by this Index</summary>
        protected Dictionary<string, CompositeIndexRecord<T>> UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>();

        /// <summary>A list of non-unique objects</summary>
        protected List<CompositeIndexRecord<T>> NonUniqueItems = new List<CompositeIndexRecord<T>>();

        /// <summary>
        /// Get or sets the serialized dictionary
        /// </summary>
        /// <value>The serialized dictionary.</value>
        public override Dictionary<long, string> SerializedDictionary
        {
            // Builds the dictionary from NonUniqueItems, which holds every record whatever the
            // Style. ToDictionary throws on a duplicate primary key.
            get { return NonUniqueItems.ToDictionary(a => a.PrimaryKey, a=>a.GetIndexValue()); }
            set
            {
                // Replaces all content, and reads Style at this point, so Style must be set before
                // this property is assigned.
                NonUniqueItems = new List<CompositeIndexRecord<T>>(value.Count);
                if (Style == IndexStyle.Unique)
                {
                    UniqueItems = new Dictionary<string, CompositeIndexRecord<T>>(value.Count);
                }
                foreach (var item in value.Select(pair => new CompositeIndexRecord<T>(this, pair.Key, pair.Value)))
                {
                    NonUniqueItems.Add(item);
                    if (Style == IndexStyle.Unique)
                    {
                        // Two records with the same serialized value make Add throw
                        // ArgumentException here, not the unique-violation message.
                        UniqueItems.Add(item.GetIndexValue(), item);
                    }
                }
            }
        }
        /// <summary>
        /// Clears this instance lazy loaded values.
        /// </summary>
        public override void ClearLazyLoadedValues()
        {
            foreach (var item in NonUniqueItems)
            {
                // Drops cached records; the next read of LazyValue loads them again from the
                // database.
                item.LazyValue = null;
            }
        }
        /// <summary>
        /// Clears this instance.
        /// </summary>
        public override void Clear()
        {
            IsDirty = true;
            // An empty index is already in order, so it needs no sort.
            NeedsSorted = false;
            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }

        /// <summary>
        /// Does an insert of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The index values.</param>
        public override void Insert(Int64 primaryKey, List<object> indexValues)
        {
            var index = ObjectArrayStringSerializer.Serialize(indexValues);
            // The check uses the serialized string, so two value lists are duplicates only when
            // they serialize to the same text.
            if (Style == IndexStyle.Unique && UniqueItems.ContainsKey(index))
            {
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(indexValues, primaryKey, ClassName, IndexName));
            }

            InsertNotUnique(primaryKey, index);


        }

        /// <summary>
        /// Adds the record to both collections without checking. Callers must have checked
        /// uniqueness first, or UniqueItems.Add throws.
        /// </summary>
        private void InsertNotUnique(Int64 primaryKey, string index)
        {
            var item = new CompositeIndexRecord<T>(this, primaryKey, index);
            IsDirty = true;
            // Appending breaks the sort order, so any insert sets NeedsSorted.
            NeedsSorted = true;

            if (Style == IndexStyle.Unique)
            {
                UniqueItems.Add(index, item);
            }

            NonUniqueItems.Add(item);
        }


        /// <summary>
        /// Does an update of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        /// <param name="indexValues">The index values.</param>
        public override void Update(Int64 primaryKey, List<object> indexValues)  
        {
            var index = ObjectArrayStringSerializer.Serialize(indexValues);
            PerformUpdate(primaryKey, index);
        }

        private void PerformUpdate(Int64 primaryKey, string index)
        {
            if (Style == IndexStyle.Unique)
            {
                UpdateUnique(primaryKey, index);
            }

            // Unique bookkeeping runs first so a violation throws before NonUniqueItems changes.
            UpdateNonUnique(primaryKey, index);
        }

        private void UpdateUnique(Int64 primaryKey, string index)
        {
            if (UniqueItems.ContainsKey(index))
            {
                // The same primary key keeping its value changes nothing, and the non-unique pass
                // finds the value unchanged as well.
                if (UniqueItems[index].PrimaryKey == primaryKey)
                {
                    //A simple update of an existing row
                    return;
                }
                // The message receives the serialized string, not the list, so it uses the
                // single-value wording.
                throw new NinjaDbProException(Common.BuildUniqueIndexViolationMessage(index, primaryKey, ClassName,
                                                                                   IndexName));
            }

            var found = false;
            IComparable foundIndex = null;
            // A linear scan, because UniqueItems is keyed by value and not by primary key.
            foreach (var item in UniqueItems)
            {
                if (item.Value.PrimaryKey == primaryKey)
                {
                    found = true;
                    foundIndex = item.Key;
                    break;
                }
            }

            if (found)
            {
                UniqueItems.Remove((string)foundIndex);
            }

            // The unique entry reuses the record in NonUniqueItems when there is one, so both
            // share the same lazy cache.
            var newItem = NonUniqueItems.FirstOrDefault(item => item.PrimaryKey == primaryKey) ?? new CompositeIndexRecord<T>(this, primaryKey, index);
            UniqueItems.Add(index, newItem);
            IsDirty = true;
        }

        private void UpdateNonUnique(Int64 primaryKey, string index)
        {
            var existing = NonUniqueItems.FirstOrDefault(item => item.PrimaryKey == primaryKey);

            //Insert if needed
            if (existing == null)
            {
                // Updating a primary key that is not in the index inserts it.
                existing = Style == IndexStyle.Unique ? UniqueItems[index] : new CompositeIndexRecord<T>(this, primaryKey, index);
                NonUniqueItems.Add(existing);
                IsDirty = true;
                NeedsSorted = true;
                return;
            }

            //Update if needed
            if (existing.GetIndexValue() != index)
            {
                IsDirty = true;
                NeedsSorted = true;
                existing.SetIndexValue(index);
                // The cached record may no longer match the new value, so it is dropped and loaded
                // again on next access.
                existing.LazyValue = null;
            }
        }

        /// <summary>
        /// Does a delete of the specified primary key
        /// </summary>
        /// <param name="primaryKey">The primary key.</param>
        public override void Delete(Int64 primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // Deleting a primary key that is not in the index does nothing and leaves it
                // clean.
                if (UniqueItems.Any(item => item.Value.PrimaryKey == primaryKey))
                {
                    var index = UniqueItems.First(item => item.Value.PrimaryKey == primaryKey).Key;
                    UniqueItems.Remove((string)index);
                    IsDirty = true;
                    NeedsSorted = true;
                }
            }

            var existing = NonUniqueItems.FirstOrDefault(item => item.PrimaryKey == primaryKey);
            if (existing != null)
            {
                NonUniqueItems.Remove(existing);
                IsDirty = true;
                NeedsSorted = true;
            }
        }

        /// <summary>
        /// Gets the primary keys
        /// </summary>
        /// <param name="indexValue">The index value.</param>
        /// <returns></returns>
        public override List<Int64> GetPrimaryKeys(object indexValue)  
        {
            // The value is converted to a string and compared with the serialized index text, so
            // the caller must pass text in that serialized form.
            string stringIndexValue = (string)Common.ChangeType(indexValue, typeof(object), typeof(string));
            return (NonUniqueItems.Where(item => Common.Compare(item.GetIndexValue(), stringIndexValue)).Select(a => a.PrimaryKey).ToList());
        }

        /// <summary>
        /// Gets all the primary keys in the index in descending order
        /// </summary>
        /// <returns></returns>
        public override List<Int64> GetAllPrimaryKeysDescending()
        {
            // Orders by serialized string and so compares as text. For example "10" comes before
            // "9".
            var list = NonUniqueItems.OrderByDescending(a => a.GetIndexValue()) as IOrderedEnumerable<CompositeIndexRecord<T>>;
            return (list.Select(a => a.PrimaryKey)).ToList();
        }

        /// <summary>
        /// Gets all the primary keys in the index in ascending order
        /// </summary>
        /// <returns></returns>
        public override List<Int64> GetAllPrimaryKeys()
        {
            // The order is the current list order; it is ascending only after SortIndex has run
            // since the last change.
            return (NonUniqueItems.Select(a => a.PrimaryKey)).ToList();

        }

        /// <summary>
        /// Sorts the index
        /// </summary>
        public override void SortIndex()
        {
            // Orders as text by serialized value. It leaves NeedsSorted and IsDirty as they were.
            NonUniqueItems = NonUniqueItems.OrderBy(a => a.GetIndexValue()).ToList();
        }

        /// <summary>
        /// Queries the index
        /// </summary>
        /// <returns></returns>
        public override List<CompositeIndexRecord<T>> Query()
        {
            // Returns the live list, so changes the caller makes to it change the index itself.
            return NonUniqueItems;
        }

        /// <summary>
        /// Gets the index record that matches the search exactly
        /// </summary>
        /// <param name="indexValues">The index values.</param>
        /// <returns></returns>
        public override List<CompositeIndexRecord<T>> GetIndexRecordExactMatch(List<object> indexValues)
        {
            var returnObject = new List<CompositeIndexRecord<T>>();

            var searchIndex = ObjectArrayStringSerializer.Serialize(indexValues);

            // A unique index finds the key by hashing and returns at most one record; a non-unique
            // index scans the whole list.
            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(searchIndex))
                {
                    returnObject.Add(UniqueItems[searchIndex]);
                }
            }
            else
            {
                returnObject.AddRange(NonUniqueItems.Where(item => item.GetIndexValue() == searchIndex));
            }

            return returnObject;
        }

    }
}

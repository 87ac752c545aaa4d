using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro.Properties;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Custom index
    /// </summary>
    public class Index
    {
        /// <summary>
        /// Can use this to add a friendly name to an index
        /// </summary>
        public string Name;

        #region private
        private string _className;
        private string _indexName;
        private bool _isDirty;
        private IndexStyle _style;
        #endregion

        /// <summary>
        /// The properties associated with this query. Must specify in order
        /// </summary>
        public List<string> Properties = new List<string>();

        /// <summary>
        /// Non unique items
        /// </summary>
        public Dictionary<long, string> NonUniqueItems = new Dictionary<long, string>();

        /// <summary>
        /// Unique  items
        /// </summary>
        public Dictionary<string, long> UniqueItems = new Dictionary<string, long>();

        /// <summary>
        /// Defaults to unique index
        /// </summary>
        public Index()
        {
            Style = IndexStyle.Unique;
        }

        public string ClassName
        {
            get { return _className; }
            set { _className = value; }
        }

        public string IndexName
        {
            get { return _indexName; }
            set { _indexName = value; }
        }

        /// <summary>
        /// Builds an violations message
        /// </summary>
        public string BuildUniqueIndexViolationMessage(string indexValue, long primaryKey)
        {    
            string message = string.Format(Strings.UniqueIndexViolationMessage, indexValue, primaryKey, ClassName, IndexName);
            return message;
        }

        /// <summary>
        /// True if the index changes and should be saved the file system
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        /// <summary>
        /// Unique or non unique. Defaults to unique
        /// </summary>
        public IndexStyle Style
        {
            get { return _style; }

            set
            {
                _style = value;
            }
        }

        /// <summary>
        /// Empties the index. Useful in an update or if the index is corrupt
        /// </summary>
        public void Clear()
        {
            // The index is marked changed even when it was already empty.
            IsDirty = true;
            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }

        /// <summary>
        /// Sorts the items in the index. Useful after items added via editing
        /// </summary>
        public void SortIndex()
        {
            if (Style == IndexStyle.Unique)
            {
                // The dictionary is rebuilt in key order so that enumerating it afterwards yields
                // record numbers by index value. Any later Remove can free a slot that the next
                // Add reuses, which breaks that order again.
                UniqueItems = UniqueItems.OrderBy(e => e.Key).ToDictionary(e => e.Key, e => e.Value);
            }
            else
            {
                // Orders by index value, then by record number, so records that share a value come
                // out in ascending record order. Rebuilding the dictionary relies on it keeping
                // insertion order while nothing is removed.
                NonUniqueItems = NonUniqueItems.OrderBy(e => e.Value).ThenBy(e=>e.Key).ToDictionary(e => e.Key, e => e.Value);
            }
        }

        public List<long> GetAllPrimaryKeys()
        {          
            List<long> found = new List<long>();

            if (Style == IndexStyle.Unique)
            {               
                // Returns the record numbers in the dictionary's current enumeration order, which
                // follows index value order only after SortIndex.
                found.AddRange(UniqueItems.Select(e => e.Value));
            }
            else
            {
                found.AddRange(NonUniqueItems.Select(e => e.Key));
            }

            return found;
        }


        /// <summary>
        /// Returns all primary keys for the index, not sorted by primary key
        /// </summary>
        public List<long> GetAllPrimaryKeysDescending()
        {
            List<long> found = new List<long>();

            if (Style == IndexStyle.Unique)
            {
                // Reverses by index value rather than by record number, so the record numbers
                // themselves need not come out descending.
                found.AddRange(UniqueItems.OrderByDescending(e => e.Key).Select(e => e.Value));
            }
            else
            {
                // Mirrors the sort in SortIndex, reversed: highest index value first, and within
                // one value the highest record number first.
                found.AddRange(NonUniqueItems.OrderByDescending(e => e.Value).ThenByDescending(e => e.Key).Select(e => e.Key));
            }

            return found;
        }      

        /// <summary>
        /// Gets a list of primary keys for the specified index
        /// </summary>
        public List<long> GetPrimaryKeys(string indexValue)
        {
            List<long> found = new List<long>();

            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(indexValue))
                {
                    found.Add(UniqueItems[indexValue]);
                }

            }
            else
            {
                // Compares every entry's value, so this scan grows with the size of the index. It
                // returns an empty list when no record holds the value.
                found.AddRange(NonUniqueItems.Where(e => e.Value == indexValue).Select(e => e.Key));
            }

            return found;
        }

        /// <summary>
        /// Removes an item in the index by primary id
        /// </summary>
       public void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // A unique index keeps each record number under at most one value, so the first
                // match is the only one. A null result means the record is not indexed.
                string firstKey = UniqueItems.Where(e => e.Value == primaryKey).Select(e => e.Key).FirstOrDefault();

                if (firstKey!=null)
                {
                    UniqueItems.Remove(firstKey);
                    IsDirty = true;
                }
            }
            else
            {
                if (NonUniqueItems.ContainsKey(primaryKey))
                {
                    NonUniqueItems.Remove(primaryKey);
                    IsDirty = true;
                }
            }
        }       

        /// <summary>
        /// Inserts an item to the index
        /// </summary>
        public void Insert(long primaryKey, string indexValue)
        {
            // The index is marked changed before the duplicate check, so it stays flagged even
            // when the insert throws.
            IsDirty = true;

            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(indexValue))
                {
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey));
                }

                // Adding a value that is already present throws NinjaDbProException. Because the
                // dictionary is keyed by value, a null index value throws from the dictionary
                // instead.
                UniqueItems.Add(indexValue, primaryKey);
            }
            else
            {
                // A record number can appear only once here. Inserting the same record number
                // twice throws from Dictionary.Add, and the index stays marked changed.
                NonUniqueItems.Add(primaryKey, indexValue);
            }
        }

        /// <summary>
        /// Updates the index with a new value
        /// </summary>
        public void Update(long primaryKey, string indexValue)
        {
            if (Style == IndexStyle.Unique)
            {
                UpdateUnique(primaryKey, indexValue);
            }
            else
            {
                UpdateNonUnique(primaryKey, indexValue);
            }
        }

        private void UpdateNonUnique(long primaryKey, string indexValue)
        {
            // A missing record is added rather than rejected, so Update also serves as an insert.
            // The index is marked changed only when something actually changes.
            if (!NonUniqueItems.ContainsKey(primaryKey))
            {
                IsDirty = true;
                NonUniqueItems.Add(primaryKey, indexValue);
            }
            else  if (NonUniqueItems[primaryKey] != indexValue)
            {
                IsDirty = true;
                NonUniqueItems[primaryKey] = indexValue;
            }
        }

        private void UpdateUnique(long primaryKey, string indexValue)
        {
            //See if the unique already exists
            if (UniqueItems.ContainsKey(indexValue))
            {
                // Writing the same value back for the same record is a no-op and leaves the index
                // unmarked. Only a different record holding the value counts as a violation.
                if (UniqueItems[indexValue] == primaryKey) //If the primary key matches do nothing
                {
                    return;
                }
                else
                { 
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey));
                }                
            }

            bool found = false;
            string keyFound = null;

            //See if we need to delete the item
            foreach (KeyValuePair<string, long> item in UniqueItems)
            {
                if (item.Value == primaryKey)
                {
                    found = true;
                    keyFound = item.Key;
                    break;
                }
            }

            if (found)
            {
                UniqueItems.Remove(keyFound);
            }

            // Reached only when no record holds the value, so this Add cannot throw a
            // duplicate-key error.
            UniqueItems.Add(indexValue, primaryKey);
            IsDirty = true;
        }
    }       
}

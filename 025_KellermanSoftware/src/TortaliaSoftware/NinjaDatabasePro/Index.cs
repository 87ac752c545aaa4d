/*
 * Keeps an in-memory secondary index that maps string index values to long primary keys, stored in
 * one of two dictionaries chosen by Style. The Unique style keys entries by index value, so each
 * value points to one record and duplicates throw. The other style keys entries by primary key, so
 * many records can share a value. Insert, Update, Delete and Clear keep the dictionaries in step
 * with records and set IsDirty when they change. Readers fetch keys for one value, or every key in
 * ascending or descending order.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using TortaliaSoftware.NinjaDatabasePro.Properties;
using TortaliaSoftware.NinjaDatabasePro.Interfaces;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public class Index
    {
        #region Public fields
        public string Name;
        public List<string> Properties = new List<string>();

        /// <summary>
        /// Keyed by primary key with the index value as the entry, so each record holds one value.
        /// Only the non-unique style reads or writes it.
        /// </summary>
        public Dictionary<long, string> NonUniqueItems = new Dictionary<long, string>();
        /// <summary>
        /// Keyed by index value with the primary key as the entry. Only the Unique style reads or
        /// writes it.
        /// </summary>
        public Dictionary<string, long> UniqueItems = new Dictionary<string, long>();
        #endregion

        #region Private fields
        private string _className;
        private string _indexName;
        private bool _isDirty;
        private IndexStyle _style;
        #endregion

        #region Constructor
        public Index()
        {
            // Changing Style later only sets the field, so existing entries stay in the dictionary
            // of the old style.
            Style = IndexStyle.Unique;
        }
        #endregion

        #region Public Properties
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
        #endregion

        #region Public Methods
        public string BuildUniqueIndexViolationMessage(string indexValue, long primaryKey)
        {
            // The format receives the value, the primary key, the class name and the index name as
            // arguments 0 to 3.
            return String.Format(Resources.ViolatesUniqueIndex, indexValue, primaryKey, ClassName, IndexName);
        }
        #endregion

        #region Public Properties
        public bool IsDirty
        {
            get { return _isDirty; }
            set { _isDirty = value; }
        }

        public IndexStyle Style
        {
            get { return _style; }
            set { _style = value; }
        }
        #endregion

        #region Public Methods
        public void Clear()
        {
            // Marks the index dirty even when both dictionaries are already empty.
            IsDirty = true;
            UniqueItems.Clear();
            NonUniqueItems.Clear();
        }
        public void SortIndex()
        {
            // Rebuilds the active dictionary in sorted order without setting IsDirty. For
            // non-unique entries {5:"b", 2:"a", 3:"a"}, sorting by value and then by key gives the
            // order 2, 3, 5.
            if (Style == IndexStyle.Unique) UniqueItems = UniqueItems.OrderBy(k => k.Key).ToDictionary(kp => kp.Key, kp => kp.Value);
            else NonUniqueItems = NonUniqueItems.OrderBy(k => k.Value).ThenBy(kp => kp.Key).ToDictionary(kp => kp.Key, kp => kp.Value);
        }
        public List<long> GetAllPrimaryKeys()
        {
            List<long> returnValue = new List<long>();

            if (Style == IndexStyle.Unique)
            {
                // Uses plain dictionary enumeration with no sort, unlike the descending version
                // below.
                returnValue.AddRange(UniqueItems.Select(p => p.Value));
            }
            else returnValue.AddRange(NonUniqueItems.Select(p => p.Key));

            return returnValue;
        }
        public List<long> GetAllPrimaryKeysDescending()
        {
            List<long> returnValue = new List<long>();

            if (Style == IndexStyle.Unique)
            {
                // Sorts explicitly. For the non-unique example {5:"b", 2:"a", 3:"a"} this yields
                // 5, 3, 2.
                returnValue.AddRange(UniqueItems.OrderByDescending(k => k.Key).Select(p => p.Value));
            }
            else returnValue.AddRange(NonUniqueItems.OrderByDescending(k => k.Value).ThenByDescending(kp => kp.Key).Select(p => p.Key));

            return returnValue;
        }
        public List<long> GetPrimaryKeys(string indexValue)
        {
            List<long> primaryKeys = new List<long>();

            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(indexValue))
                {
                    primaryKeys.Add(UniqueItems[indexValue]);
                }
            }
            else
            {
                // Scans every entry, so the cost grows with index size. The list is empty when no
                // record has the value.
                primaryKeys.AddRange(NonUniqueItems.Where(p => p.Value == indexValue).Select(p => p.Key));
            }

            return primaryKeys;
        }
        public void Delete(long primaryKey)
        {
            if (Style == IndexStyle.Unique)
            {
                // The unique dictionary is keyed by value, so finding a primary key needs a scan.
                // FirstOrDefault yields null when the key is absent, and then nothing is removed
                // and IsDirty is left unchanged.
                string deleteKey = UniqueItems.Where(p => p.Value == primaryKey).Select(p => p.Key).FirstOrDefault();

                if (deleteKey != null)
                {
                    UniqueItems.Remove(deleteKey);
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
        public void Insert(long primaryKey, string indexValue)
        {
            // This is set before the uniqueness check, so a rejected insert still marks the index
            // dirty.
            IsDirty = true;

            if (Style == IndexStyle.Unique)
            {
                if (UniqueItems.ContainsKey(indexValue))
                {
                    throw new NinjaDbProException(BuildUniqueIndexViolationMessage(indexValue, primaryKey));
                }
                UniqueItems.Add(indexValue, primaryKey);
            }
            else
            {
                // Dictionary.Add throws if the primary key is already present, so changing a
                // record's value must go through Update.
                NonUniqueItems.Add(primaryKey, indexValue);
            }
        }
        public void Update(long primaryKey, string indexValue)
        {
            if (Style == IndexStyle.Unique)
            {
                UpdateUnique(primaryKey, indexValue);
            }
            else UpdateNonUnique(primaryKey, indexValue);
        }
        #endregion

        #region Private methods
        /// <summary>
        /// Works as an upsert: an existing entry is overwritten only when its value differs, and a
        /// missing one is added.
        /// </summary>
        private void UpdateNonUnique(long primaryKey, string newIndexValue)
        {
            if (NonUniqueItems.ContainsKey(primaryKey))
            {
                if (NonUniqueItems[primaryKey] != newIndexValue)
                {
                    IsDirty = true;
                    NonUniqueItems[primaryKey] = newIndexValue;
                }
            }
            else
            {
                IsDirty = true;
                NonUniqueItems.Add(primaryKey, newIndexValue);
            }
        }

        private void UpdateUnique(long primaryKey, string newIndexValue)
        {
            // The new key already exists with that value
            if (UniqueItems.ContainsKey(newIndexValue))
            {
                // No change
                if (UniqueItems[newIndexValue] == primaryKey)
                {
                    return;
                }

                // The new key has a value but that value belongs to someone else
                // *** Unique exception
                throw new NinjaDbProException(BuildUniqueIndexViolationMessage(newIndexValue, primaryKey));
            }

            // Past the check above, newIndexValue is unused, so this finds any older value owned
            // by the same primary key.
            bool IsFound = false;
            string primaryKeyToRemove = null;
            // Could be the same value being overwritten or a new value being added
            foreach (KeyValuePair<string, long> kv in UniqueItems)
            {
                if (kv.Value == primaryKey)
                {
                    IsFound = true;
                    primaryKeyToRemove = kv.Key;
                    break;
                }
            }

            if (IsFound)
            {
                // Removing the old value keeps one entry per record. For example, {"a":7} updated
                // to "b" for key 7 becomes {"b":7}.
                UniqueItems.Remove(primaryKeyToRemove);
            }

            // Insert the new value at the primary key
            UniqueItems.Add(newIndexValue, primaryKey);
            // Also reached when the primary key had no earlier entry, so Update doubles as insert
            // here.
            IsDirty = true;
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.Text;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Base class for all database indices
    /// </summary>
    public abstract partial class BaseIndex : IIndex
    {
        #region Constructor
        /// <summary>
        /// Defaults for a new index: unique style, unsorted, and nothing yet to save. Subtypes or
        /// loaders set the real style after construction.
        /// </summary>
        protected BaseIndex()
        {
            // Uniqueness is the default, so a non-unique index must set Style explicitly or
            // duplicate keys are treated as violations.
            Style = IndexStyle.Unique;
            NeedsSorted = true;
            // A fresh index holds no changes, so it starts clean until an insert, update or delete
            // marks it dirty.
            IsDirty = false;
            // The stored index leaves out the live database reference (set again on load).
            KellermanSoftware.SerializationWinRT.Serializer.SetIgnoreProperties(GetType(), new[] { nameof(DatabaseReference) });
        }
        #endregion

        #region Public Abstract methods
        /// <summary>
        /// Clears out lazy loaded values
        /// </summary>
        public abstract void ClearLazyLoadedValues();

        /// <summary>
        /// Clears index of all items
        /// </summary>
        public abstract void Clear();

        /// <summary>
        /// Deletes a single item in the index
        /// </summary>
        /// <param name="primaryKey">The primary key</param>
        public abstract void Delete(long primaryKey);

        /// <summary>
        /// Get all primary keys that match the specified index value
        /// </summary>
        public abstract List<long> GetPrimaryKeys(Object indexValue);

        /// <summary>
        /// Gets all primary keys sorted descending
        /// </summary>
        /// <returns>A list of keys</returns>
        public abstract List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Get all primary keys
        /// </summary>
        public abstract List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Forces resort of an index over all objects
        /// </summary>
        public abstract void SortIndex();
        #endregion

        #region Members
        /// <summary>
        /// Name of the index
        /// </summary>
        public virtual string IndexName { get; set; }

        /// <summary>
        /// Name of the class that this index hangs off of
        /// </summary>
        public virtual string ClassName { get; set; }

        /// <summary>
        /// Style of index (unique, non-unique)
        /// </summary>
        public virtual IndexStyle Style { get; set; }

        /// <summary>
        /// Indicates whether or not an index needs sorted
        /// </summary>
        public virtual bool NeedsSorted { get; set; }

        /// <summary>
        /// Indicates whether the index needs saved
        /// </summary>
        public virtual bool IsDirty { get; set; }



        /// <summary>
        /// The live database reference is kept out of what gets stored for the index (the
        /// constructor registers it with the serializer), so only the index's own state is persisted.
        /// </summary>
        [IgnoreColumn]
        public virtual NinjaDbPro DatabaseReference { get; set; }
        #endregion


        #region Static helper methods
        protected static string BuildUniqueIndexViolationMessage(object indexValue, long primaryKey, string className, string indexName)
        {
            // The exact type check means only a plain List<object>, the form composite values
            // take, is expanded; any other collection, including a subclass, falls through to its
            // own ToString.
            if (indexValue != null && indexValue.GetType() == typeof(List<object>))
            {
                StringBuilder strBld = new StringBuilder();
                List<object> valueList = (List<object>)indexValue;

                // Each value is followed by a space, so [5, null] renders as "5 null " with a
                // trailing space.
                foreach (object currentValue in valueList)
                {
                    // Null entries print as the word "null" so the message still shows their
                    // position instead of dropping them.
                    if (currentValue == null)
                        strBld.Append("null ");
                    else
                        strBld.Append(currentValue.ToString() + " ");
                }



                return string.Format("Unique index violation: The key {0} already exists for primaryKey {1} in class {2} and index {3}", strBld, primaryKey, className, indexName);
            }
            else
            {
                // A null single value formats as an empty string here, because string.Format
                // writes nothing for a null argument.
                return string.Format("Unique index violation: The key {0} already exists for primaryKey {1} in class {2} and index {3}", indexValue, primaryKey, className, indexName);
            }
        }
        #endregion
    }
}

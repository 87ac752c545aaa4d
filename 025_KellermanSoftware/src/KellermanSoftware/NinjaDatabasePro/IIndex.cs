namespace KellermanSoftware.NinjaDatabasePro
{
    using System.Collections.Generic;

    /// <summary>
    /// Common contract for single and composite indexes; inserts can be batched and sorted later
    /// with SortIndex.
    /// </summary>
    public interface IIndex
    {
        /// <summary>
        /// The name of the index
        /// </summary>
        string IndexName { get; set; }

        /// <summary>
        /// The name of the class that contains the property
        /// </summary>
        string ClassName { get; set; }

        /// <summary>
        /// Is this index dirty (requires an update)
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// The type of index this is
        /// </summary>
        IndexStyle Style { get; set; }

        /// <summary>
        /// Does this index need to be resorted on next access
        /// </summary>
        bool NeedsSorted { get; set; }

        /// <summary>
        /// The database context reference for this index
        /// </summary>
        NinjaDbPro DatabaseReference { get; set; }

        /// <summary>
        /// Clear any objects that may have been saved into memory as opposed to the binary stream
        /// </summary>
        void ClearLazyLoadedValues();

        /// <summary>
        /// Clear the index of all information
        /// </summary>
        void Clear();

        /// <summary>
        /// Delete the primary key from every entry in the index
        /// </summary>
        void Delete(long primaryKey);

        /// <summary>
        /// Get all the primary keys that include the object as part of their index
        /// </summary>
        List<long> GetPrimaryKeys(object indexValue);

        /// <summary>
        /// Return all primary keys in this index in descending order
        /// </summary>
        List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Return all primary keys in this index
        /// </summary>
        List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sort the index after an insert / update / delete
        /// </summary>
        void SortIndex();
    }
}

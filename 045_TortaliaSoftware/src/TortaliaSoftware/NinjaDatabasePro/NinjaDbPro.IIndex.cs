using System.Collections.Generic;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Defines methods that all index types must have in common
    /// </summary>
    public interface IIndex
    {
        /// <summary>
        /// The name of the actual index
        /// </summary>
        string IndexName { get; set; }

        /// <summary>
        /// The name of the C# class the index is based on
        /// </summary>
        string ClassName { get; set; }

        /// <summary>
        /// Returns true if the index has unwritten data
        /// </summary>
        bool IsDirty { get; set; }

        /// <summary>
        /// The type of index (Unique or Non Unique)
        /// </summary>
        IndexStyle Style { get; set; }

        /// <summary>
        /// Tells us if the index needs to be sorted
        /// </summary>
        bool NeedsSorted { get; set; }

        /// <summary>
        /// Reference back to the database
        /// </summary>
        NinjaDbPro DatabaseReference { get; set; }

        /// <summary>
        /// Clear out loaded keys for the index (Used for lazy loading loaded indexes)
        /// </summary>
        void ClearLazyLoadedValues();

        /// <summary>
        /// Delete the index from memory
        /// </summary>
        void Clear();

        /// <summary>
        /// Delete the key from memory
        /// </summary>
        /// <param name="primaryKey"></param>
        void Delete(long primaryKey);

        /// <summary>
        /// Given an index value, get the primary keys (row id) of the records that are in the database that match that index value
        /// </summary>
        /// <param name="indexValue"></param>
        /// <returns></returns>
        List<long> GetPrimaryKeys(object indexValue);

        /// <summary>
        /// Return a sorted List of primary keys descending. Sorted by the first value of the index.
        /// </summary>
        /// <returns></returns>
        List<long> GetAllPrimaryKeysDescending();

        /// <summary>
        /// Get a sorted List of primary keys ascending. Sorted by the first value of the index.
        /// </summary>
        /// <returns></returns>
        List<long> GetAllPrimaryKeys();

        /// <summary>
        /// Sort the index
        /// </summary>
        void SortIndex();
    }
}

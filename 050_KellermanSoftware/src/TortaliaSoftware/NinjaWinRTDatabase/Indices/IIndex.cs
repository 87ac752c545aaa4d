/*
 * Declares what every index shares: name and class, dirty and sort flags, a uniqueness style,
 * clearing and deleting, and lookups mapping an index value, or all entries, to record primary
 * keys.
 */
using System.Collections.Generic;

namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    ///     Common members of all indexes
    /// </summary>
    public interface IIndex
    {
        string IndexName { get; set; }

        string ClassName { get; set; }

        bool IsDirty { get; set; }

        IndexStyle Style { get; set; }

        bool NeedsSorted { get; set; }

        NinjaDbPro DatabaseReference { get; set; }

        void ClearLazyLoadedValues();

        void Clear();

        void Delete(long primaryKey);

        List<long> GetPrimaryKeys(object indexValue);

        List<long> GetAllPrimaryKeysDescending();

        List<long> GetAllPrimaryKeys();

        void SortIndex();
    }
}

using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Sort a list by scavenging type
    /// </summary>
    internal sealed class CacheSort : IComparer<CacheInfo>
    {
        private readonly ScavengingType _columnToSort;

        /// <summary>
        /// Create a new instance of the CacheSort object
        /// </summary>
        public CacheSort(ScavengingType columnToSort)
        {
            _columnToSort = columnToSort;
        }

        /// <summary>
        /// Returns value indicating which cache should be returned first by the specified scavenging type
        /// </summary>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            switch (_columnToSort)
            {
                case ScavengingType.LeastRecentlyUsed:
                    // Every case orders descending by its measure, so the entry to evict first
                    // sorts last. For example, LastUsed times 10:00 and 09:00 give 10:00 first and
                    // 09:00 last.
                    return y.LastUsed.CompareTo(x.LastUsed);
                case ScavengingType.LargestSizeInBytes:
                    // Ascending by size so the largest entry sorts last, matching the
                    // evict-from-the-end order.
                    return x.BytesUsed.CompareTo(y.BytesUsed);
                case ScavengingType.SmallestSizeInBytes:
                    return y.BytesUsed.CompareTo(x.BytesUsed);
                case ScavengingType.LeastFrequentlyUsed:
                    return y.TimesUsed.CompareTo(x.TimesUsed);
                case ScavengingType.Oldest:
                    return y.CreateDate.CompareTo(x.CreateDate);
                default:
                    // An undefined strategy throws on the first comparison, not in the
                    // constructor.
                    throw new Exception("Type not defined " + _columnToSort);
            }
        }
    }
}

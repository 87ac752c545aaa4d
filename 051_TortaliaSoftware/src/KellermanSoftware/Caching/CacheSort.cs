using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Used to sort the cache.  Can sort by any of the scavenging types.
    /// </summary>
    internal sealed class CacheSort : IComparer<CacheInfo>
    {
        /// <summary>
        /// What column to sort by.
        /// </summary>
        private readonly ScavengingType _columnToSort;

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="columnToSort">What column to sort by.</param>
        public CacheSort(ScavengingType columnToSort)
        {
            _columnToSort = columnToSort;
        }

        /// <summary>
        /// Compare two cache objects .
        /// </summary>
        /// <param name="x">First object.</param>
        /// <param name="y">Second object.</param>
        /// <returns>Results of the comparison.</returns>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            // Every case except SmallestSizeInBytes compares y to x, so the order is descending.
            // For example, TimesUsed 5 sorts before TimesUsed 2, and the newest CreateDate or
            // LastUsed comes first.
            switch (_columnToSort)
            {
                case ScavengingType.LeastFrequentlyUsed:
                    return y.TimesUsed.CompareTo(x.TimesUsed);

                case ScavengingType.Oldest:
                    return y.CreateDate.CompareTo(x.CreateDate);

                case ScavengingType.LeastRecentlyUsed:
                    return y.LastUsed.CompareTo(x.LastUsed);

                case ScavengingType.LargestSizeInBytes:
                    return y.BytesUsed.CompareTo(x.BytesUsed);

                // This case alone compares x to y, so the order is ascending. BytesUsed 100 sorts
                // before 400.
                case ScavengingType.SmallestSizeInBytes:
                    return x.BytesUsed.CompareTo(y.BytesUsed);
                // A ScavengingType value with no case here throws on the first comparison, so the
                // sort fails.
                default:
                    throw new Exception("Unknown sort method " + _columnToSort);
            }
        }
    }
}

#region using
using System.Collections.Generic;

#endregion

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Compare two cache item info objects
    /// </summary>
    sealed internal class CacheSort
        : IComparer<CacheInfo>
    {
        /// <summary>
        /// Chooses which CacheInfo field the comparison uses.
        /// </summary>
        private readonly ScavengingType _columnToSort;

        /// <summary>
        /// Constructor to compare the cache info objects
        /// </summary>
        /// <param name="columnToSort">type of sort</param>
        public CacheSort(ScavengingType columnToSort)
        {
            _columnToSort = columnToSort;
        }

        /// <summary>
        /// Compare the values
        /// </summary>
        /// <param name="x">first cache info</param>
        /// <param name="y">second cache info</param>
        /// <returns>0 for the same, -1 for less and 1 for greater</returns>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            switch (_columnToSort)
            {
                case ScavengingType.LeastFrequentlyUsed:
                    // The order is reversed, so higher TimesUsed values sort first.
                    return y.TimesUsed.CompareTo(x.TimesUsed);

                case ScavengingType.Oldest:
                    // The order is reversed, so newer CreateDate values sort first.
                    return y.CreateDate.CompareTo(x.CreateDate);

                case ScavengingType.LeastRecentlyUsed:
                    // The order is reversed, so more recent LastUsed values sort first.
                    return y.LastUsed.CompareTo(x.LastUsed);

                case ScavengingType.LargestSizeInBytes:
                    // Entries are ordered by ascending BytesUsed.
                    return (x.BytesUsed.CompareTo(y.BytesUsed));

                case ScavengingType.SmallestSizeInBytes:
                    // The order is reversed, so entries with larger BytesUsed sort first.
                    return (y.BytesUsed.CompareTo(x.BytesUsed));

                default:
                    // Any ScavengingType without a case here makes every comparison throw, so
                    // sorting fails.
                    throw new System.Exception($"Did not recognize the column {_columnToSort}");
            }
        }
    }
}

using System;
using System.Collections.Generic;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Custom sorter
    /// </summary>
    /// <seealso cref="System.Collections.Generic.IComparer{KellermanSoftware.Caching.CacheInfo}" />
    internal sealed class CacheSort : IComparer<CacheInfo>
    {
        private readonly ScavengingType _columnToSort;

        /// <summary>
        /// Initializes a new instance of the <see cref="CacheSort"/> class.
        /// </summary>
        /// <param name="columnToSort">The column to sort.</param>
        public CacheSort(ScavengingType columnToSort)
        {
            _columnToSort = columnToSort;
        }

        /// <summary>
        /// Compares two cache info objects
        /// </summary>
        /// <param name="x">The first cache info</param>
        /// <param name="y">The second cache info</param>
        /// <returns>
        /// 0 if the same
        /// 1 if x first
        /// -1 if y first
        /// </returns>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            switch (_columnToSort)
            {
                case ScavengingType.LeastFrequentlyUsed:
                    // Reversed operands sort the most-used entry first, so the least-used entries
                    // end up last.
                    return y.TimesUsed.CompareTo(x.TimesUsed);

                case ScavengingType.Oldest:
                    // Newest creation date sorts first and the oldest entry sorts last.
                    return y.CreateDate.CompareTo(x.CreateDate);

                case ScavengingType.LeastRecentlyUsed:
                    // Most recently used entry sorts first and the least recently used sorts last.
                    return y.LastUsed.CompareTo(x.LastUsed);

                case ScavengingType.SmallestSizeInBytes:
                    // Largest entry sorts first and the smallest sorts last.
                    return y.BytesUsed.CompareTo(x.BytesUsed);

                case ScavengingType.LargestSizeInBytes:
                    // Operands are not reversed here, so the smallest sorts first and the largest
                    // sorts last.
                    return x.BytesUsed.CompareTo(y.BytesUsed);

                default:
                    // Any policy value without a case fails the sort instead of picking an order.
                    throw new Exception($"{_columnToSort} is not valid");
            }
        }
    }
}

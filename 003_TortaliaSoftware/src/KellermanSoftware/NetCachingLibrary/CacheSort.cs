/*
 * Compares CacheInfo entries for sorting by a chosen scavenging type. In every case the entry that
 * best matches the type's name ends up last in an ascending sort. For example, the least
 * frequently used entry, the largest entry or the oldest entry sorts to the end.
 */
using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Sorts cache info items according to the scavenging type
    /// </summary>
    internal sealed class CacheSort : IComparer<CacheInfo>
    {
        private ScavengingType _columnToSort;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="columnToSort">Column to sort on</param>
        public CacheSort(ScavengingType columnToSort)
        {
            _columnToSort = columnToSort;
        }

        /// <summary>
        /// Implements a comparer to sort the generic list
        /// </summary>
        /// <param name="x"></param>
        /// <param name="y"></param>
        /// <returns></returns>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            // x and y are swapped where needed to keep that order. For example, under
            // LeastFrequentlyUsed with TimesUsed 5 and 2, the comparison returns 2.CompareTo(5),
            // which is negative, so the entry used 5 times sorts first. Each field is read through
            // .Value, so the compared entries need that field set.
            switch (_columnToSort)
            {
                case (ScavengingType.LeastFrequentlyUsed):
                    return y.TimesUsed.Value.CompareTo(x.TimesUsed.Value);
                case (ScavengingType.LargestSizeInBytes):
                    return x.BytesUsed.Value.CompareTo(y.BytesUsed.Value);
                case (ScavengingType.LeastRecentlyUsed):
                    return y.LastUsed.Value.CompareTo(x.LastUsed.Value);
                case (ScavengingType.SmallestSizeInBytes):
                    return y.BytesUsed.Value.CompareTo(x.BytesUsed.Value);
                case (ScavengingType.Oldest):
                    return y.CreateDate.Value.CompareTo(x.CreateDate.Value);
                default:
                    // Any scavenging value without a case throws during the sort, not when the
                    // comparer is built.
                    throw new Exception("Unhandled comparison type: " + this._columnToSort);
            }
        }
    }
}

/*
 * Orders CacheInfo entries by the criterion chosen at construction, so a sort with this comparer
 * ranks entries by use count, creation date, last use or byte size.
 */
using System;
using System.Collections.Generic;
using KellermanSoftware.Caching;


namespace CacheHelpers
{
    internal sealed class ScavengingComparer : IComparer<CacheInfo>
    {
        #region Members

        private CacheInfo.ScavengingState _scavenge = new CacheInfo.ScavengingState();

        #endregion

        #region Constructor

        public ScavengingComparer(ScavengingType scavengingType)
        {
            _scavenge.scavengingType = scavengingType;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Every case except LargestSizeInBytes swaps the operands, giving descending order: with
        /// TimesUsed 5 and 2, the larger count sorts first.
        /// </summary>
        public int Compare(CacheInfo x, CacheInfo y)
        {
            switch (_scavenge.scavengingType)
            {
                case ScavengingType.LeastFrequentlyUsed:
                    return y.TimesUsed.CompareTo(x.TimesUsed);

                case ScavengingType.Oldest:
                    // The newest CreateDate sorts first and the oldest sorts last.
                    return y.CreateDate.CompareTo(x.CreateDate);

                case ScavengingType.LeastRecentlyUsed:
                    return y.LastUsed.CompareTo(x.LastUsed);

                case ScavengingType.LargestSizeInBytes:
                    // Unswapped, so the smallest BytesUsed sorts first and the largest sorts last.
                    return x.BytesUsed.CompareTo(y.BytesUsed);

                case ScavengingType.SmallestSizeInBytes:
                    return y.BytesUsed.CompareTo(x.BytesUsed);

                default:
                    // Thrown at the first comparison, not at construction.
                    throw new Exception("Unknown scavenging type: " + _scavenge.scavengingType);

            }

        }
        #endregion

    }
}

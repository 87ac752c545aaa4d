/*
 * Enumerates the orders in which cached items can be chosen for removal.
 */
namespace KellermanSoftware.Caching
{
    public enum ScavengingType
    {
        LeastFrequentlyUsed = 0,
        Oldest = 1,
        LeastRecentlyUsed = 2,
        LargestSizeInBytes = 3,
        SmallestSizeInBytes = 4,
    }
}

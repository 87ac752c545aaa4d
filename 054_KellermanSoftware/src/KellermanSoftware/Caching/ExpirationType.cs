/*
 * Enumerates the expiration modes a caller can pick when saving items.
 */
namespace KellermanSoftware.Caching
{
    public enum ExpirationType
    {
        Absolute = 0,
        Sliding = 1,
        AssemblyVersion = 2,
        Never = 3,
    }
}

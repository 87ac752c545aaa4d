/*
 * Enumerates four expiration kinds with explicit integer values zero through three.
 */
#region


#endregion

namespace KellermanSoftware.NetCachingLibrary
{
    public enum ExpirationType
    {
        Absolute = 0,
        Sliding = 1,
        AssemblyVersion = 2,
        Never = 3
    }
}

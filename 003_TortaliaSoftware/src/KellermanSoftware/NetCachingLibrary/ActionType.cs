/*
 * Names the two kinds of queued cache work: saving an item or deleting one.
 */
namespace KellermanSoftware.NetCachingLibrary
{
    internal enum ActionType
    {
        Save,
        Delete
    }
}

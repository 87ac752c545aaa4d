/*
 * Defines four named choices for when a file should be copied.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    public enum SynchronizationMode
    {
        CopyOnlyIfTheFileDoesNotExist,
        CopyIfTheSizeIsDifferentOrDateIsNewer,
        CopyOnlyIfNewer,
        CopyOnlyIfSizeIsDifferent
    }
}

/*
 * Status values a search operation can report, including finished and canceled.
 */
namespace TortaliaSoftware.FileSearchLibrary
{
    public enum OperationStatus
    {
        Ready,
        GettingFiles,
        Indexing,
        Searching,
        Finished,
        Canceled,
        GettingDirectories
    }
}

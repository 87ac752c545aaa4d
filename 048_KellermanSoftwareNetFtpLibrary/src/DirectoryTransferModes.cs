namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// This enum represents the search modes
    /// </summary>
    internal enum DirectoryTransferModes
    {
        /// <summary>
        /// Upload or download all files in the directory
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Apply a regex or name pattern and then the changed file will be uploaded or downloaded.
        /// </summary>
        Pattern = 1,

        /// <summary>
        /// Apply a regex and then the changed file will be uploaded or downloaded.
        /// </summary>
        Regex = 2,

        /// <summary>
        /// Upload or download files above a certain byte size
        /// </summary>
        ByteSize = 3,

        /// <summary>
        /// Upload or download files between 2 dates
        /// </summary>
        DateRange = 4,

        /// <summary>
        /// Upload or download files that are newer between a source and destination folder
        /// </summary>
        Sync = 5,

        /// <summary>
        /// Upload or download directories without uploading or downloading files
        /// </summary>
        DirectoryOnly = 6,

        /// <summary>
        /// Upload or download files that are newer between a source and destination folder and delete files on the destination if they do not exist at the source
        /// </summary>
        SyncWithDelete = 7
    }
}

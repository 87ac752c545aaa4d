namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// File information fields for sorting on the FTPDirectoryListInfo
    /// </summary>
    public enum FtpSortColumn
    {
        /// <summary>
        /// File Name
        /// </summary>
        FileName = 0,

        /// <summary>
        /// The file modification time
        /// </summary>
        Modified,

        /// <summary>
        /// The file size in bytes
        /// </summary>
        SizeInBytes
    }
}

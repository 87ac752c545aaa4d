using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Information about a files stored on an FTP server
    /// </summary>
    public class FTPFileInfo
    {
        /// <summary> 
        /// Create a default object
        /// </summary> 
        public FTPFileInfo()
        {
            // Every string starts empty rather than null, so callers and the sorter can compare
            // names without null checks.
            SizeInBytes = 0;
            // MinValue marks a date that was not parsed from the listing; it sorts before every
            // real date.
            Modified = DateTime.MinValue;
            IsDirectory = false;
            FileName = string.Empty;
            LinkedName = string.Empty;
            Permissions = string.Empty;
            IsLinked = false;
            MappedName = string.Empty;
        }

        /// <summary>
        /// Linux permissions in the form 777
        /// </summary>
        public string Permissions { get; set; }

        /// <summary>
        /// True if this is a linked file or folder
        /// </summary>
        public bool IsLinked { get; set; }

        /// <summary>
        /// If this is a linked file or folder, it will contain
        /// the name of where it is linked to
        /// </summary>
        public string LinkedName { get; set; }

        /// <summary>
        /// Filename
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// True if a directory, false if a file
        /// </summary>
        public bool IsDirectory { get; set; }

        /// <summary>
        /// Modified date and time
        /// </summary>
        public DateTime Modified { get; set; }

        /// <summary>
        /// Size of the file, or 0 if a directory
        /// </summary>
        public long SizeInBytes { get; set; }

        /// <summary>
        /// The mapped name if a file filter is enabled
        /// </summary>
        public string MappedName { get; set; }
    }

}

using System;

namespace KellermanSoftware.NetFtpLibrary
{
    /// <summary>
    /// Interface to abstract file system access for Android, iOS, or other operating systems
    /// </summary>
    internal interface IFileSystemStorage
    {
        /// <summary>
        /// Write text to a temporary file
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="text"></param>
        /// <returns>The name of the file created or null if not successful</returns>
        String WriteTempTextFile(String fileName, String text);

        /// <summary>
        /// Delete a temp file
        /// </summary>
        /// <param name="fileName"></param>
        void DeleteTempFile(String fileName);
    }
}

/*
 * Writes and deletes text files in a per-user directory chosen from environment variables, behind
 * an internal interface so the storage can be replaced. Both methods join the same base directory
 * with a bare file name. A name written by WriteTempTextFile is therefore removed by passing that
 * same name to DeleteTempFile.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.IO;
    using System.Runtime.InteropServices;

    internal interface IFileSystemStorage
    {
        /// <summary>
        /// Writes the temporary text file.
        /// </summary>
        /// <param name="fileName">Name of the file.</param>
        /// <param name="text">The text.</param>
        /// <returns>Path to the file</returns>
        string WriteTempTextFile(string fileName, string text);

        /// <summary>
        /// Deletes a temporary file from local application storage
        /// </summary>
        /// <param name="fileName">The file name to delete. No path is required.</param>
        void DeleteTempFile(string fileName);
    }

    internal sealed class DefaultFileSystemStorage : IFileSystemStorage
    {
        /// <summary>
        /// On Windows this reads the LocalAppData variable, and elsewhere HOME. The variable is
        /// read again on every access.
        /// </summary>
        internal static string LocalApplicationDataPath => Environment.GetEnvironmentVariable(RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? "LocalAppData" : "HOME");

        public string WriteTempTextFile(string fileName, string text)
        {
            string localPath = Path.Combine(LocalApplicationDataPath, fileName);
            // Any existing file with this name is overwritten.
            File.WriteAllText(localPath, text);

            return localPath;
        }

        public void DeleteTempFile(string fileName)
        {
            File.Delete(Path.Combine(LocalApplicationDataPath, fileName));
        }
    }
}

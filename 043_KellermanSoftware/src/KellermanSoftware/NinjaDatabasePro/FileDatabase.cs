using System;
using System.IO;
using System.IO.IsolatedStorage;
using App.Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Physical file database using files
    /// </summary>
    public class FileDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        /// <summary>
        /// Delete a file from a specified directory
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(String file)
        {
            // File.Delete does not throw when the file is missing, so deleting an absent table
            // file is a no-op; a missing directory in the path does throw.
            File.Delete(file);
        }

        /// <summary>
        /// Checks to see if a directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
        {
            // Returns false rather than throwing for a null, empty or inaccessible path.
            return Directory.Exists(path);
        }

        /// <summary>
        /// Check to see if the file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        /// <summary>
        /// Create a directory in the storage device
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            Directory.CreateDirectory(path);
        }
        /// <summary>
        /// Create a stream to a file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string path, FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            return new FileStreamWrapper(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copy all files from a source directory to a destination directory overwriting existing files if they exist
        /// </summary>
        /// <param name="sourceDir">The source directory "c:\tables"</param>
        /// <param name="destDir">The destination directory "c:\tablesBackup"</param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // Fails early so a missing source is reported by name instead of as an empty copy.
            if (!DirectoryExists(sourceDir))
            {
                throw new NinjaDbProException(sourceDir + " does not exist", new object[0]);
            }

            // CreateDirectory also builds any missing parent directories, so a nested backup path
            // works in one call.
            if (!DirectoryExists(destDir))
            {
                CreateDirectory(destDir);
            }

            // Only files at the top level are listed; subdirectories of sourceDir are not copied.
            string[] files = Directory.GetFiles(sourceDir);

            foreach (string file in files)
            {
                using (IStorageStream sourceStream = StreamFactory(file, FileMode.Open, System.IO.FileAccess.Read))
                {
                    // Only the file name is kept, so each file lands directly in destDir under the
                    // same name.
                    String destFile = System.IO.Path.Combine(destDir, System.IO.Path.GetFileName(file));

                    // FileMode.Create truncates an existing destination file, which is what makes
                    // the copy overwrite.
                    using(IStorageStream destStream = StreamFactory(destFile, FileMode.Create, System.IO.FileAccess.Write))
                    {
                        CopyStream(sourceStream, destStream);
                    }
                }
            }            
        }

        /// <summary>
        /// Delete a directory
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteDirectory(string dir)
        {
            // Recursive delete removes every file and subdirectory; without true a non-empty table
            // directory would throw.
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Nothing to dispose
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Holds a type
        /// </summary>
        internal sealed class TypeHolder
        {
            internal Type targetType;
        }
    }
}

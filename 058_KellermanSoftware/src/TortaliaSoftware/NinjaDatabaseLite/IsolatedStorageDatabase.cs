using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Stores a database in Isolated Storage
    /// </summary>
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        /// <summary>
        /// Opens the user store for the application
        /// </summary>
        public IsolatedStorageDatabase()
        {
            // The store is scoped to the user and application, so every instance opens the same
            // sandbox.
            StorageFile = IsolatedStorageFile.GetUserStoreForApplication();
        }

        /// <summary>
        /// The folder to store files in
        /// </summary>
        public string StorageDirectory
        {
            get { return RootFolder; }
            set { RootFolder = value; }
        }

        /// <summary>
        /// Delete a file from storage
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(string file)
        {
            StorageFile.DeleteFile(file);
        }

        /// <summary>
        /// True if the directory exists in storage
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
        {
            return StorageFile.DirectoryExists(path);
        }

        /// <summary>
        /// True if the file exists in storgage
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            return StorageFile.FileExists(path);
        }

        /// <summary>
        /// Create a directory in storage
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            StorageFile.CreateDirectory(path);
        }

        /// <summary>
        /// Create a stream from a file
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
           return new IsolatedStorageMutliLockStream(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copies the files in one directory to another
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // Only subfolders of sourceDir are checked, so a source folder that holds files but no
            // subfolders is reported as not found and nothing is copied.
            if (StorageFile.GetDirectoryNames(sourceDir).Length == 0)
            {
                throw new Exception(sourceDir + Resources.DirectoryNotFound);
            }
            else 
            {
                // GetDirectoryNames with destDir as the search pattern returns bare names, so a
                // nested destDir such as a path with a backslash never matches and CreateDirectory
                // runs again; creating a folder that already exists is allowed by Isolated
                // Storage.
                if (!StorageFile.GetDirectoryNames(destDir).Contains(destDir))
                {
                    StorageFile.CreateDirectory(destDir);
                }
                // The trailing backslash lists the files inside sourceDir rather than matching
                // sourceDir itself; subfolders are not copied, only the top-level files.
                var items = StorageFile.GetFileNames(sourceDir + Constants.BackSlash);
                if (items.Length > 0)
                {
                    foreach (var item in items)
                    {
                        var sourceFile = sourceDir + Constants.BackSlash + item;
                        // The source stream is opened before the destination, and both are closed
                        // after each file, so at most two handles are held at once.
                        using (var readStream = StreamFactory(sourceFile, FileMode.Open, FileAccess.Read))
                        {
                            var destFile = destDir + Constants.BackSlash + item as String;

                            // FileMode.Create truncates any existing file of the same name in
                            // destDir, so a copy replaces earlier contents rather than appending.
                            using (var writeStream = StreamFactory(destFile, FileMode.Create, FileAccess.Write))
                            {
                                CopyStream(readStream, writeStream as IStorageStream);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Delete a directory from storage
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteDirectory(string dir)
        {
            // Isolated Storage refuses to delete a folder that still holds files, so its files are
            // deleted first; a folder with subfolders still fails at the final delete.
            var getFiles = StorageFile.GetFileNames(dir + Constants.BackSlash);
            foreach (var file in getFiles)
            {
                StorageFile.DeleteFile(dir + Constants.BackSlash + (String)file);
            }
            StorageFile.DeleteDirectory(dir);
        }

        /// <summary>
        /// Get a list of directories starting at path
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string[] GetDirectoryNames(string path)
        {
            return (string[])StorageFile.GetDirectoryNames(path);
        }

        /// <summary>
        /// Get a list of files
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string[] GetFileNames(string path)
        {
            return (string[])StorageFile.GetFileNames(path);
        }

        /// <summary>
        /// Get all bytes in a file
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public byte[] GetFileBytes(string filePath)
        {
            return GetBytesFromFile(filePath);
        }

        /// <summary>
        /// Write out bytes to a file
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        public void SaveFileBytes(byte[] data, string fileName)
        {
            WriteBytesToFile(data, fileName);
        }

        /// <summary>
        /// Dispose the isolated storage
        /// </summary>
        public void Dispose()
        {
            // Disposing closes the user store for this instance; the object should not be used
            // afterwards.
            StorageFile.Dispose();
        }

        /// <summary>
        /// Read all bytes from an isolated storage file
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private byte[] GetBytesFromFile(string fileName)
        {
            byte[] fileBytes;
            using (var isoFile = StreamFactory(fileName, FileMode.Open, FileAccess.Read))
            {
                using (var stream = new MemoryStream())
                {
                    var buffer = new byte[4096];
                    int bytesRead;
                    // Reading continues until Read returns zero, so a short read in the middle
                    // does not end the copy early. A 10000-byte file takes reads of 4096, 4096 and
                    // 1808 bytes.
                    while ((bytesRead = isoFile.Read(buffer, 0, 4096)) > 0)
                    {
                        stream.Write(buffer, 0, bytesRead);
                    }
                    stream.Seek(0, SeekOrigin.Begin);
                    // ToArray copies the whole buffer regardless of position, so an empty file
                    // yields a zero-length array rather than null.
                    fileBytes = stream.ToArray();
                }
            }
            return fileBytes;
        }

        /// <summary>
        /// Write out an array of bytes to an isolated storage file
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        private void WriteBytesToFile(byte[] data, string fileName)
        {
            // FileMode.Create truncates an existing file, so a shorter array never leaves old
            // bytes behind at the end.
            using (var isoFile = StreamFactory(fileName, FileMode.Create, FileAccess.Write))
            {
                isoFile.Write(data, 0, data.Length);
            }
        }

    }
}

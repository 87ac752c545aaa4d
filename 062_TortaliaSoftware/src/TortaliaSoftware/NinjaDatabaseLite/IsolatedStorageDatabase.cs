using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Security;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// A concrete database that persists to Isolated Storage
    /// </summary>
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        #region Fields (1)


        IsolatedStorageFile isolatedStorage;

        #endregion Fields


        #region Properties (1)


        /// <summary>
        /// Get or set the directory the database file is stored in
        /// </summary>
        public string StorageDirectory { get; set; }

        #endregion Properties


        #region Methods (15)

        // Public Methods (12) 

        /// <summary>
        /// Delete a file on the file system
        /// </summary>
        public void DeleteFile(string file)
        {
            isolatedStorage.DeleteFile(file);
        }

        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">The path to check</param>
        public bool DirectoryExists(string path)
        {
            return isolatedStorage.DirectoryExists(path);
        }

        /// <summary>
        /// Check if a file exists
        /// </summary>
        /// <param name="path">The path to check</param>
        public bool FileExists(string path)
        {
            return isolatedStorage.FileExists(path);
        }

        /// <summary>
        /// Create a directory
        /// </summary>
        public void CreateDirectory(string path)
        {
            isolatedStorage.CreateDirectory(path);
        }

        /// <summary>
        /// Open a file system stream for reading or writing
        /// </summary>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return new IsolatedStorageAdapter(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copy recursively from a source directory to dest directory
        /// </summary>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // Throws when sourceDir has no subdirectories, even if it holds files, so a folder
            // with only files cannot be copied.
            if (isolatedStorage.GetDirectoryNames(sourceDir).Length == 0) throw new Exception(sourceDir);

            //See if the destination directory exists on the file system
            var directoryNames = isolatedStorage.GetDirectoryNames(destDir);
            // GetDirectoryNames returns bare names, so the comparison with the full destDir path
            // only matches when destDir is a single top-level name.
            if (!directoryNames.Contains(destDir))
                isolatedStorage.CreateDirectory(destDir); //The directory does not exist so you can create it

            //Get the files to be copied
            string[] files = isolatedStorage.GetFileNames(Path.Combine(sourceDir, "*.*"));

            // Copy the files and overwrite if it exists
            foreach (string patientName in files)
            {
                string fromName = Path.Combine(sourceDir, patientName);

                // The source stream stays open until the destination is written and closed, so
                // each file pair is held open together.
                using (IStorageStream source = this.StreamFactory(fromName, FileMode.Open, FileAccess.Read))
                {
                    string destinationName = Path.Combine(destDir, patientName);

                    // FileMode.Create truncates an existing destination file, so a copy always
                    // replaces it rather than appending.
                    using (IStorageStream destination = this.StreamFactory(destinationName, FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(source, destination);
                    }

                }

            }
        }

        /// <summary>
        /// Delete a directory and all files
        /// </summary>
        public void DeleteDirectory(string dir)
        {
            var files = isolatedStorage.GetFileNames(dir + "/*.*");
            foreach (string f in files)
            {
                isolatedStorage.DeleteFile(dir + "/" + f);
            }

            // The store only removes an empty directory, so every file is deleted first; a
            // subdirectory left in dir makes this call fail.
            isolatedStorage.DeleteDirectory(dir);
        }

        /// <summary>
        /// Get a list of directory names
        /// </summary>
        public string[] GetDirectoryNames(string path)
        {
            return isolatedStorage.GetDirectoryNames(path);
        }

        /// <summary>
        /// Get a list of file names
        /// </summary>
        public string[] GetFileNames(string path)
        {
            return isolatedStorage.GetFileNames(path);
        }

        /// <summary>
        /// Get all the bytes from a file
        /// </summary>
        public byte[] GetFileBytes(string filePath)
        {
            return LoadBytesFromAFile(filePath);
        }

        /// <summary>
        /// Save bytes to a file filer deleting the contents if it exists
        /// </summary>
        /// <param name="data">The data</param>
        /// <param name="fileName">The file path</param>
        public void SaveFileBytes(byte[] data, string fileName)
        {
            SaveBytes(data, fileName);
        }

        /// <summary>
        /// Dispose the IsolatedStorage
        /// </summary>
        public void Dispose()
        {
            // A using block with an empty body simply disposes the store; it is not nulled, so
            // later calls use a disposed object.
            using (isolatedStorage)
            {

            }
        }

        // Private Methods (2) 

        private byte[] LoadBytesFromAFile(string fileName)
        {
            byte[] binaryData = null;

            using (var incomingStream = this.StreamFactory(fileName, FileMode.Open, FileAccess.Read))
            {
                using (System.IO.Stream memoryStream = new System.IO.MemoryStream())
                {
                    int bytesRead;

                    while (true)
                    {
                        // A new 4096-byte buffer is made on every pass; only the first bytesRead
                        // bytes of it are written, so a short last read adds no padding.
                        byte[] chunk = new byte[4096];

                        // A read of zero marks the end of the file; an empty file yields a
                        // zero-length array rather than null.
                        if ((bytesRead = incomingStream.Read(chunk, 0, 4096)) <= 0) break;

                        memoryStream.Write(chunk, 0, bytesRead);
                    }

                    memoryStream.Seek(0, SeekOrigin.Begin);
                    // ToArray copies the whole buffer whatever the position, so the Seek above
                    // does not change the result.
                    binaryData = ((MemoryStream)memoryStream).ToArray();
                }
            }

            return binaryData;
        }

        private void SaveBytes(byte[] data, string fileName)
        {
            // FileMode.Create empties an existing file first, so a shorter save leaves no old
            // trailing bytes.
            using (var stream = this.StreamFactory(fileName, FileMode.Create, FileAccess.Write))
            {
                // A null data array throws here, once the file has already been created or
                // emptied.
                stream.Write(data, 0, data.Length);
            }
        }

        public IsolatedStorageDatabase()
        {
            // The store is taken from the adapter once and shared by every method until Dispose.
            isolatedStorage = IsolatedStorageAdapter.GetIsolatedStorageFile();
        }

        #endregion Methods
    }
}

using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.IO.IsolatedStorage;

namespace KellermanSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Each call opens and disposes its own application store, so no store handle is held between
    /// calls.
    /// </summary>
    public class IsolatedStorageDatabase : IStorage
    {

        /// <summary>
        /// Gets the StorageDirectory
        /// </summary>
        public string StorageDirectory { get; set; }

        /// <summary>
        /// Opens a stream from the storage device
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <param name="fileShare"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string fileName, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess, System.IO.FileShare fileShare)
        {
            // Every stream gets its own adapter. The caller owns it and must dispose it.
            return new IsolatedStorageAdapter(fileName, fileMode, fileAccess, fileShare);
        }

        /// <summary>
        /// Opens a stream from the storage device
        /// </summary>
        /// <param name="fileName"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string fileName, System.IO.FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            return new IsolatedStorageAdapter(fileName, fileMode, fileAccess); ;
        }

        /// <summary>
        ///Determines if the specified file exists on the storage device 
        /// </summary>
        /// <param name="fileName"></param>
        /// <returns></returns>
        public bool FileExists(string fileName)
        {
            bool fileFound;

            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {

                fileFound = store.FileExists(fileName);

            }

            return fileFound;
        }

        /// <summary>
        ///Creates the specified directory on the storage device
        /// </summary>
        /// <param name="directoryName"></param>
        public void CreateDirectory(string directoryName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.CreateDirectory(directoryName);
            }
        }

        /// <summary>
        ///Determines if the specified directory exists on the storage device 
        /// </summary>
        /// <param name="directoryName"></param>
        /// <returns></returns>
        public bool DirectoryExists(string directoryName)
        {
            bool directoryFound;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                directoryFound = store.DirectoryExists(directoryName);
            }

            return directoryFound;
        }

        /// <summary>
        ///Deletes the specified file from the storage device 
        /// </summary>
        /// <param name="fileName"></param>
        public void DeleteFile(string fileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                store.DeleteFile(fileName);
            }
        }

        /// <summary>
        ///Returns the filename for all files in the storage directory that match the search pattern
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public string[] GetFileNames(string searchPattern)
        {
            string[] fileNames;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                fileNames = store.GetFileNames(searchPattern);
            }

            return fileNames;
        }

        /// <summary>
        ///Returns the filename for all directory in the storage directory that match the search pattern
        /// </summary>
        /// <param name="searchPattern"></param>
        /// <returns></returns>
        public string[] GetDirectoryNames(string searchPattern)
        {
            string[] directoryNames;
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                directoryNames = store.GetDirectoryNames(searchPattern);
            }

            return directoryNames;
        }


        /// <summary>
        /// Copies one directory and all subdirectories and files to another directory
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                //First create the root directory
                if (!store.DirectoryExists(destDir))
                {
                    store.CreateDirectory(destDir);
                }


                // Subdirectories are found by pattern and copied flat into destDir. Files from
                // every subdirectory land beside each other, and names that repeat overwrite
                // earlier copies.
                string[] directories = store.GetDirectoryNames(sourceDir + "/" + NinjaDbStrings.SEARCH_ALL);

                foreach (string d in directories)
                {
                    string[] filenames = store.GetFileNames(sourceDir + "/" + d + "/" + NinjaDbStrings.SEARCH_ALL);


                    foreach (string file in filenames)
                    {
                        CopyFile(sourceDir + "/" + d + "/" + file, destDir + "/" + file);
                    }

                }

                // Top-level files are copied last, so on a name clash they win over files copied
                // from subdirectories.
                string[] files = store.GetFileNames(sourceDir + "/" + NinjaDbStrings.SEARCH_ALL);

                foreach (string file in files)
                {
                    CopyFile(sourceDir + "/" + file, destDir + "/" + file);
                }
            }
        }

        /// <summary>
        /// Copies one IsolatedStorageFile to another file
        /// </summary>
        /// <param name="sourceFileName"></param>
        /// <param name="destinationFileName"></param>
        public void CopyFile(string sourceFileName, string destinationFileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // A missing source is skipped and nothing is created at the destination.
                if (!store.FileExists(sourceFileName))
                {
                    return;
                }

                using (var source = store.OpenFile(sourceFileName, FileMode.Open))
                {
                    // FileMode.Create overwrites an existing destination file.
                    using (var dest = store.OpenFile(destinationFileName, FileMode.Create))
                    {
                        int bytesRead;
                        var buffer = new byte[1024];

                        while ((bytesRead = source.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            dest.Write(buffer, 0, bytesRead);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Saves the bytes to the filesystem
        /// </summary>
        /// <param name="bytes"></param>
        /// <param name="destinationFileName"></param>
        public void SaveFileBytes(byte[] bytes, string destinationFileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // This replaces any existing file with exactly these bytes.
                using (var dest = store.OpenFile(destinationFileName, FileMode.Create))
                {
                    dest.Write(bytes, 0, bytes.Length);
                }
            }
        }
            /// <summary>
            /// Loads a file and returns the bytes
            /// </summary>
            /// <param name="sourceFileName"></param>
            /// <returns></returns>
        public byte[] GetFileBytes(string sourceFileName)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(sourceFileName))
                {
                    // A missing file gives null rather than an exception. CopyStorage relies on
                    // that to skip entries.
                    return null;
                }

                using (var source = store.OpenFile(sourceFileName, FileMode.Open))
                {
                    var outStream = new MemoryStream();
                    const int readLength = 4096;
                    byte[] buffer = new byte[readLength];
                    int bytesRead;
                    while ((bytesRead =
                       source.Read(buffer, 0, readLength)) > 0)
                    {
                        outStream.Write(buffer, 0, bytesRead);
                    }
                    outStream.Seek(0, 0);


                    return outStream.ToArray();
                }
            }
        }

    }
}

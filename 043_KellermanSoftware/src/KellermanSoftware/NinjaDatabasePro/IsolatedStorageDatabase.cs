using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using App.Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A physical database using isolated storage
    /// </summary>
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        #region Constructors

        /// <summary>
        /// Create a new IsolatedStorageDatabase
        /// </summary>
        public IsolatedStorageDatabase()
        {
            // One store handle is held for the object's lifetime and released in Dispose, so use
            // this class in a using block.
            isolatedStorage = IsolatedStorageFile.GetUserStoreForDomain();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Delete a file from a specified directory
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(String file)
        {            
            isolatedStorage.DeleteFile(file);
        }

        /// <summary>
        /// Checks to see if a directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
        {
            // Existence is inferred from a name lookup: the path counts as present when the store
            // returns at least one match.
            return (isolatedStorage.GetDirectoryNames(path).Length != 0);
        }

        /// <summary>
        /// Check to see if the file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            // The path is treated as a search pattern, so any match counts as the file existing.
            string[] files = isolatedStorage.GetFileNames(path);
            return (files.Length > 0);
        }

        /// <summary>
        /// Create a directory in the storage device
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            isolatedStorage.CreateDirectory(path);
        }

        /// <summary>
        /// Create a stream to the IsolatedStorage
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string path, FileMode fileMode, System.IO.FileAccess fileAccess)
        {
            return new ByteLookupTwo(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copy all files from a source directory to a destination directory overwriting existing files if they exist
        /// </summary>
        /// <param name="sourceDir">The source directory "c:\tables"</param>
        /// <param name="destDir">The destination directory "c:\tablesBackup"</param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // Same existence test as DirectoryExists, failing early with the source name in the
            // message.
            if (isolatedStorage.GetDirectoryNames(sourceDir).Length == 0)
            {
                throw new NinjaDbProException(sourceDir + " does not exist", new object[0]);
            }

            // The store returns bare names, so the full destDir only matches when it is a single
            // level; otherwise CreateDirectory runs again, which is harmless for an existing
            // directory.
            if ((isolatedStorage.GetDirectoryNames(destDir)).Contains(destDir) == false)
            {
                isolatedStorage.CreateDirectory(destDir);
            }


            // The "*.*" pattern lists files in sourceDir only; returned names carry no directory
            // part.
            var files = isolatedStorage.GetFileNames(Path.Combine(sourceDir, "*.*"));

            foreach (var file in files)
            {
                // Names come back without their directory, so the source path must be rebuilt
                // before opening.
                String sourceFile = Path.Combine(sourceDir, file);

                using (var sourceStream = StreamFactory(sourceFile, FileMode.Open, System.IO.FileAccess.Read))
                {
                    String destFile = Path.Combine(destDir, file);

                    // FileMode.Create replaces any existing destination file of the same name.
                    using (var destStream = StreamFactory(destFile, FileMode.Create, System.IO.FileAccess.Write))
                    {
                        CopyStream(sourceStream as IStorageStream, destStream as IStorageStream);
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
            // Isolated storage cannot delete a non-empty directory, so its files are removed
            // first.
            var files = isolatedStorage.GetFileNames(Path.Combine(dir, "*.*"));

            foreach (String file in files)
            {
                // Subdirectories are not removed, so DeleteDirectory below throws if dir still
                // contains one.
                isolatedStorage.DeleteFile(Path.Combine(dir, file));
            }

            isolatedStorage.DeleteDirectory(dir);
        }

        /// <summary>
        /// Dispose of the Isolated Storage handle
        /// </summary>
        public void Dispose()
        {
            // Releases the store handle opened in the constructor; the object is unusable
            // afterwards.
            isolatedStorage.Dispose();            
        }

        #endregion
    }
}

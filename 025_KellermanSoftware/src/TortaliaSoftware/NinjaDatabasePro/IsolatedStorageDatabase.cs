using System;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Provides a Isolated Storage Storage capability
    /// </summary>
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        /// <summary>
        /// The store is scoped to the current user and application domain, so each domain sees only
        /// its own tables and folders.
        /// </summary>
        private IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForDomain();

        /// <summary>
        /// Delete a file in a Isolated Storage
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(string file)
        {
            _store.DeleteFile(file);
        }

        /// <summary>
        /// Determines if a directory exists in an Isolated Storage
        /// </summary>
        /// <param name="path"></param>
        public bool DirectoryExists(string path)
        {
            // GetDirectoryNames takes a search pattern and returns matching names, so a path is
            // reported present when at least one entry matches it.
            var directoryExists = _store.GetDirectoryNames(path).Length > 0;

            return directoryExists;
        }

        /// <summary>
        /// Determines if a file exists in an Isolated Storage
        /// </summary>
        /// <param name="path"></param>
        public bool FileExists(string path)
        {
            var fileExists = _store.GetFileNames(path).Length > 0;

            return fileExists;
        }

        /// <summary>
        /// Create a new directory
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            _store.CreateDirectory(path);
        }

        /// <summary>
        /// Create an Isolated Storage stream
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return new IsolatedStorageAdapter(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copy an Isolated Storage directory to a different directory
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // The source must already exist; copying from a missing folder throws instead of
            // silently creating an empty destination.
            if (_store.GetDirectoryNames(sourceDir).Length == 0)
            {
                throw new NinjaDbProException(sourceDir + " does not exist.");
            }

            // The destination is created only when the lookup does not list it, so copying into an
            // existing folder keeps it and overwrites files of the same name.
            if (!_store.GetDirectoryNames(destDir).Contains(destDir))
            {
                _store.CreateDirectory(destDir);
            }

            // Only files directly under the source are copied; subfolders are not walked.
            foreach (var file in _store.GetFileNames(Path.Combine(sourceDir, "*")))
            {
                var sourcePath = Path.Combine(sourceDir, file);

                using (var source = StreamFactory(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    var destinationPath = Path.Combine(destDir, file);

                    // FileMode.Create truncates any file already at the destination, so stale
                    // bytes from a longer old file cannot remain.
                    using (var destination = StreamFactory(destinationPath, FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(source, destination);
                    }
                }
            }
        }

        /// <summary>
        /// Delete an Isolated Storage directory
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteDirectory(string dir)
        {
            //Delete any child files
            foreach (var file in _store.GetFileNames(Path.Combine(dir, "*")))
            {
                // Child files are removed first because isolated storage refuses to delete a
                // folder that still holds files.
                _store.DeleteFile(Path.Combine(dir, file));
            }

            _store.DeleteDirectory(dir);
        }

        /// <summary>
        /// Cleanup code
        /// </summary>
        public void Dispose()
        {
            // Releases the store handle; no other member should be called after this.
            _store.Dispose();
        }
    }
}

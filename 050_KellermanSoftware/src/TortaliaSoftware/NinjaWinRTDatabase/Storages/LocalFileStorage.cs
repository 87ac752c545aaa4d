using System;
using System.IO;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;
using Windows.Storage;


namespace TortaliaSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    /// Local data will only be stored on the current machine
    /// </summary>

    public sealed class LocalFileStorage : BaseStorage, IStorage
    {
        /// <summary>
        /// StreamFactory Task that has to be passed in as a Func to the class constructor. This method will allow FileStorage to open file streams.
        /// </summary>
        /// <param name="filePath">The path to the file to open</param>
        /// <param name="fileMode">The file mode for the file. NinjaDatabase uses Open and OpenOrCreate mainly</param>
        /// <param name="accessMode">The access mode for the file. NinjaDatabase typically uses Read and ReadWrite</param>

        public async Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode, FileAccessMode accessMode)
        {
            // All paths are resolved relative to the app's local data folder.
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
            StorageFile storageFile;

            if (fileMode == FileMode.Open)
            {
                try
                {
                    storageFile = await storageFolder.GetFileAsync(filePath).AsTask().ConfigureAwait(false);
                }
                catch (FileNotFoundException)
                {
                    // Rethrown as is, so opening with FileMode.Open fails for a missing file
                    // instead of creating it.
                    throw;
                }
            }
            else
            {
                // Any mode other than Open or OpenOrCreate, such as Create or Truncate, maps to
                // ReplaceExisting, so an existing file is discarded and a new empty one is
                // created.
                var creationOption = fileMode == FileMode.OpenOrCreate ? CreationCollisionOption.OpenIfExists : CreationCollisionOption.ReplaceExisting;

                storageFile = await storageFolder.CreateFileAsync(filePath, creationOption).AsTask().ConfigureAwait(false);
            }

            // The returned stream is owned by the caller through the wrapper and must be disposed
            // there.
            var data = await storageFile.OpenAsync(accessMode).AsTask().ConfigureAwait(false); ;

            IStorageStream stream = new RandomAccessStorageStream(data);
            return stream;
        }

        /// <summary>
        /// Helper method to determine if a file exists
        /// </summary>
        /// <param name="path">Path to file to check</param>
        /// <returns>True if file found, otherwise false</returns>
        public async Task<bool> FileExistsAsync(string path)
        {
            bool actual = false;

            var localFolder = ApplicationData.Current.LocalFolder;

            try
            {
                // The lookup result is only used to detect existence; a missing file surfaces as
                // FileNotFoundException.
                var file = await localFolder.GetFileAsync(path).AsTask().ConfigureAwait(false);
                actual = true;
            }
            catch (FileNotFoundException)
            {
                // Only a missing file yields false; other errors such as access denied still
                // throw.
                actual = false;
            }

            return actual;
        }

        /// <summary>
        /// Deletes the file from the local folder if it exists. If there is no file at the path then
        /// the method will silently return without error.
        /// </summary>
        /// <param name="filePath">Path to the file</param>

        public async Task DeleteFileAsync(string filePath)
        {
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;

            try
            {
                var storageFile = await storageFolder.GetFileAsync(filePath).AsTask().ConfigureAwait(false);

                // PermanentDelete skips the recycle bin, so the file cannot be restored
                // afterwards.
                await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete).AsTask().ConfigureAwait(false);
            }
            catch (FileNotFoundException)
            {
                //It does not matter to the user if there was no file
            }
        }

        /// <summary>
        /// Copies all files from the source directory to the destination directory. Will overwrite any
        /// collisions.
        /// </summary>
        /// <param name="sourcePath">Path to the source folder</param>
        /// <param name="destinationPath">Path to the destination folder</param>

        public async Task CopyDirectoryAsync(string sourcePath, string destinationPath)
        {
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
            StorageFolder sourceDirectory = null, destinationDirectory = null;

            //Source
            try
            {
                sourceDirectory = await storageFolder.GetFolderAsync(sourcePath).AsTask().ConfigureAwait(false);
            }
            catch (FileNotFoundException)
            {
                //A missing source folder is reported below
            }

            if (sourceDirectory == null)
            {
                // GetFolderAsync reports a missing folder as FileNotFoundException; that case is
                // turned into the database's own exception here, while other failures propagate
                // unchanged.
                throw new NinjaDbProException(sourcePath + Constants.CANNOT_FIND_SRC_PATH_1_S);
            }

            //Destination
            var collisionOption = CreationCollisionOption.OpenIfExists;
            // OpenIfExists keeps any files already in the destination; only files with the same
            // name as a source file are replaced.
            destinationDirectory = await storageFolder.CreateFolderAsync(destinationPath, collisionOption).AsTask().ConfigureAwait(false);

            //Copy all files
            var files = await sourceDirectory.GetFilesAsync().AsTask().ConfigureAwait(false);
            // Only the top level of the source folder is copied; subfolders and their contents are
            // not.
            foreach (var item in files)
            {
                var nameCollisionOption = NameCollisionOption.ReplaceExisting;
                // The file keeps its name in the destination, and ReplaceExisting overwrites a
                // duplicate there instead of failing or renaming the copy.
                await item.CopyAsync(destinationDirectory, item.Name, nameCollisionOption).AsTask().ConfigureAwait(false); 
            }
        }

        /// <summary>
        /// Deletes the entire directory and sub-directories with its content recursively.
        /// </summary>
        /// <param name="directory">The directory.</param>
        public async Task DeleteDirectoryAsync(string directory)
        {
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;

            try
            {
                var storageDirectory = await storageFolder.GetFolderAsync(directory).AsTask().ConfigureAwait(false);

                // Deleting the folder removes its subfolders and files as well, permanently.
                await storageDirectory.DeleteAsync(StorageDeleteOption.PermanentDelete).AsTask().ConfigureAwait(false);
            }
            catch (FileNotFoundException)
            {
                //It does not matter to the user if there was no folder
            }
        }
    }
}

using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using Windows.ApplicationModel.Core;
using Windows.Storage;
using Windows.Storage.Streams;
using Windows.UI.Core;

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    /// A storage mechanism that uses the local file system
    /// </summary>
    public sealed partial class LocalFileStorage : BaseStorage, IStorage
    {
        #region Public Methods

        /// <summary>
        /// Uses the local folder of the application to return a stream
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="fileMode">The file mode</param>
        /// <param name="accessMode">The access mode</param>
        public async Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode, FileAccessMode accessMode)
        {
            // All paths are relative to the app's local folder; callers cannot reach files outside
            // it.
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
            StorageFile storageFile;

            if (fileMode == FileMode.Open)
            {
                try
                {
                    // Open never creates; a missing file surfaces to the caller as
                    // FileNotFoundException instead of an empty stream.
                    storageFile = await storageFolder.GetFileAsync(filePath).AsTask().ConfigureAwait(false);
                }
                catch (System.IO.FileNotFoundException)
                {
                    throw;
                }

            }
            else
            {
                // Creation path: ReplaceExisting is the default so every mode but OpenOrCreate
                // starts from an empty file.
                CreationCollisionOption option = CreationCollisionOption.ReplaceExisting;

                if (fileMode == FileMode.OpenOrCreate) option = CreationCollisionOption.OpenIfExists;

                storageFile = await storageFolder.CreateFileAsync(filePath, option).AsTask().ConfigureAwait(false);
            }

            // Any FileMode other than Open or OpenOrCreate falls to ReplaceExisting, so the file
            // is truncated to empty before it is opened.
            var stream = await storageFile.OpenAsync(accessMode).AsTask().ConfigureAwait(false);

            // The WinRT stream is wrapped so callers see only IStorageStream, not the
            // Windows.Storage type.
            return new RandomAccessStreamAdapter(stream);
        }

        /// <summary>
        /// Returns true if the file exists, false otherwise
        /// </summary>
        /// <param name="path">The file path</param>
        public async Task<bool> FileExistsAsync(string path)
        {
            StorageFolder isoStore = ApplicationData.Current.LocalFolder;

            try
            {
                // Existence is probed by opening the file; only FileNotFoundException means false,
                // any other failure propagates.
                await isoStore.GetFileAsync(path).AsTask().ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Deletes a file from the store
        /// </summary>
        /// <param name="filePath">The file path</param>
        public async Task DeleteFileAsync(string filePath)
        {
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;

            try
            {
                // Deleting a file that is already gone is a no-op rather than an error.
                StorageFile storageFile = await storageFolder.GetFileAsync(filePath).AsTask().ConfigureAwait(false);
                // PermanentDelete skips the recycle bin, so a deleted database file cannot be
                // recovered.
                await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete).AsTask().ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException)
            {
                //OK because we want to delete the file anyways
            }
        }

        /// <summary>
        /// Copies the source directory to destination directory
        /// </summary>
        /// <param name="sourcePath">Source directory</param>
        /// <param name="destinationPath">Destination directory</param>
        public async Task CopyDirectoryAsync(string sourcePath, string destinationPath)
        {
            // Get the file system for the application.
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;
            // Stays null when the lookup throws FileNotFoundException, which the check below turns
            // into a NinjaDbProException.
            StorageFolder sourceDir = null;

            try
            {
                sourceDir = await storageFolder.GetFolderAsync(sourcePath).AsTask().ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException)
            {
                //A missing source directory is reported below
            }

            if (sourceDir == null)
            {
                throw new NinjaDbProException("Cannot find directory " + sourcePath);
            }

            // OpenIfExists lets the copy merge into an existing destination instead of failing.
            StorageFolder destinationDir = await storageFolder.CreateFolderAsync(destinationPath, CreationCollisionOption.OpenIfExists).AsTask().ConfigureAwait(false);

            // Only files directly in the source folder are listed; subfolders and their contents
            // are not copied.
            IReadOnlyList<StorageFile> fileList = await sourceDir.GetFilesAsync().AsTask().ConfigureAwait(false);

            foreach (StorageFile storageFile in fileList)
            {
                // Same-named files in the destination are overwritten, so repeating the copy gives
                // the same result.
                await storageFile.CopyAsync(destinationDir, storageFile.Name, NameCollisionOption.ReplaceExisting).AsTask().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes the specified directory (folder)
        /// </summary>
        /// <param name="directory">The directory to delete</param>
        public async Task DeleteDirectoryAsync(string directory)
        {
            // Get the file system for the application.
            StorageFolder storageFolder = ApplicationData.Current.LocalFolder;

            try
            {
                StorageFolder storageFile = await storageFolder.GetFolderAsync(directory).AsTask().ConfigureAwait(false);
                // Removes the folder with everything it contains, permanently.
                await storageFile.DeleteAsync(StorageDeleteOption.PermanentDelete).AsTask().ConfigureAwait(false);
            }
            catch (System.IO.FileNotFoundException)
            {
                //OK because we want to delete the directory anyways
            }
        }
        #endregion
    }
}

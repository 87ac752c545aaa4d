/*
 * Serves storage calls from memory: each stream request gets a fresh in-memory stream, file and
 * directory operations do nothing, and existence checks report false.
 */
using System.Threading.Tasks;
using Windows.Storage;
using Windows.Storage.Streams;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

namespace KellermanSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    ///     Stores the database in memory
    /// </summary>
    public sealed partial class MemoryStorage : BaseStorage, IStorage
    {
        /// <summary>
        /// The path and both modes are ignored, and each call builds a separate stream object, even
        /// for the same path.
        /// </summary>
        public Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode, FileAccessMode accessMode)
        {
            return Task.FromResult<IStorageStream>(new KellermanSoftware.Caching.MemoryStorageStream());
        }

        public Task DeleteFileAsync(string filePath)
        {
            // A no-op run on the thread pool.
            return Task.Run(() => { });
        }

        public Task CopyDirectoryAsync(string sourcePath, string destinationPath)
        {
            return Task.Run(() => { });
        }

        public Task DeleteDirectoryAsync(string directory)
        {
            return Task.Run(() => { });
        }

        public Task<bool> FileExistsAsync(string path)
        {
            // False for every path.
            return Task.FromResult(false);
        }

        /// <summary>
        /// Wraps one Relationship in a class instance.
        /// </summary>
        internal sealed class RelationshipHolder
        {
            internal Relationship Relationship;
        }
    }
}

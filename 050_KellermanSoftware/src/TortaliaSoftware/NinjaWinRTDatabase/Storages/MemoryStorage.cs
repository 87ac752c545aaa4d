using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Runtime.ExceptionServices;
using System.Threading.Tasks;
using System.Xml.Serialization;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;
using TortaliaSoftware.Serialization;
using Windows.Storage;

namespace TortaliaSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    /// In memory storage
    /// </summary>
    public sealed class MemoryStorage : BaseStorage, IStorage
    {
        /// <summary>
        /// Create a stream for tables and indices 
        /// </summary>
        /// <param name="filePath">The file path</param>
        /// <param name="fileMode">Access based on mode</param>
        /// <param name="accessMode">Access mode</param>
        /// <returns>Storage stream</returns>
        public Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode, FileAccessMode accessMode)
        {
            // Every call returns a new empty stream whatever the path, mode or access, so nothing
            // written through one stream can be read back through another.
            return Task.FromResult((IStorageStream)new MemoryStorageStream());
        }

        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="filePath">The file path</param>
        public Task DeleteFileAsync(string filePath)
        {
            // Nothing exists on disk, so there is nothing to remove; the empty task still
            // completes for any path, including null.
            return Task.Run(() => { });
        }

        /// <summary>
        /// Copy directory
        /// </summary>
        /// <param name="sourcePath">Source path</param>
        /// <param name="destinationPath">Destination Path</param>
        public Task CopyDirectoryAsync(string sourcePath, string destinationPath)
        {
            // No files back this storage, so copying has no effect.
            return Task.Run(() => { });
        }

        /// <summary>
        /// Delete a directory
        /// </summary>
        /// <param name="directory">The directory</param>
        public Task DeleteDirectoryAsync(string directory)
        {
            return Task.Run(() => { });
        }

        /// <summary>
        /// Determines if file exists
        /// </summary>
        /// <param name="path">Path of the file</param>
        /// <returns>True if exists else false</returns>
        public Task<bool> FileExistsAsync(string path)
        {
            // Always false, so callers treat every table and index as absent and build it fresh in
            // memory rather than trying to load it from disk.
            return Task.FromResult(false);
        }
    }
}

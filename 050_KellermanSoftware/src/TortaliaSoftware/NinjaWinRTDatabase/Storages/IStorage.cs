/*
 * Wraps file access in async calls: opening a stream with a FileMode and a FileAccessMode,
 * deleting and copying files and directories, copying between open streams, and checking whether a
 * file exists.
 */
using System.Threading.Tasks;
using Windows.Storage;

namespace TortaliaSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    ///     File and directory operations of a storage
    /// </summary>
    public interface IStorage
    {
        Task<IStorageStream> StreamFactoryAsync(string filePath, FileMode fileMode, FileAccessMode accessMode);

        Task DeleteFileAsync(string filePath);

        Task CopyDirectoryAsync(string sourcePath, string destinationPath);

        Task DeleteDirectoryAsync(string directory);

        Task CopyStreamAsync(IStorageStream input, IStorageStream output);

        Task<bool> FileExistsAsync(string path);
    }
}

// Stand-in for Windows.Storage: ApplicationData.Current.LocalFolder rooted in a folder on disk (the environment
// variable WINRT_LOCALFOLDER, else "WinRTLocalFolder" under the user's local application data), StorageFolder,
// StorageFile, FileIO and the option enums, over System.IO. Paths may use '\' as in WinRT.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage.Streams;

namespace Windows.Storage
{
    public enum FileAccessMode
    {
        Read = 0,
        ReadWrite = 1
    }

    public enum CreationCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2,
        OpenIfExists = 3
    }

    public enum NameCollisionOption
    {
        GenerateUniqueName = 0,
        ReplaceExisting = 1,
        FailIfExists = 2
    }

    public enum StorageDeleteOption
    {
        Default = 0,
        PermanentDelete = 1
    }

    public interface IStorageItem
    {
        string Name { get; }
        string Path { get; }
    }

    public interface IStorageFile : IStorageItem
    {
    }

    public interface IStorageFolder : IStorageItem
    {
    }

    public sealed class ApplicationData
    {
        private static readonly ApplicationData current = new ApplicationData();

        public static ApplicationData Current => current;

        public StorageFolder LocalFolder
        {
            get
            {
                string root = Environment.GetEnvironmentVariable("WINRT_LOCALFOLDER");
                if (string.IsNullOrEmpty(root))
                    root = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "WinRTLocalFolder");
                Directory.CreateDirectory(root);
                return new StorageFolder(root);
            }
        }
    }

    internal static class StoragePath
    {
        internal static string Combine(string folder, string relative)
        {
            return System.IO.Path.Combine(folder, relative.Replace('\\', System.IO.Path.DirectorySeparatorChar));
        }
    }

    public sealed class StorageFolder : IStorageFolder
    {
        internal StorageFolder(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public IAsyncOperation<StorageFile> GetFileAsync(string name)
        {
            return AsyncInfo.From(() =>
            {
                string path = StoragePath.Combine(Path, name);
                if (!File.Exists(path))
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> GetFolderAsync(string name)
        {
            return AsyncInfo.From(() =>
            {
                string path = StoragePath.Combine(Path, name);
                if (!Directory.Exists(path))
                    throw new FileNotFoundException("The system cannot find the file specified.", path);
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<StorageFile> CreateFileAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.From(() =>
            {
                string path = StoragePath.Combine(Path, desiredName);
                if (File.Exists(path))
                {
                    if (options == CreationCollisionOption.FailIfExists)
                        throw new IOException("Cannot create a file when that file already exists.");
                    if (options == CreationCollisionOption.GenerateUniqueName)
                        path = UniqueName(path);
                }
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(path));
                if (options != CreationCollisionOption.OpenIfExists || !File.Exists(path))
                    File.WriteAllBytes(path, new byte[0]);
                return new StorageFile(path);
            });
        }

        public IAsyncOperation<StorageFolder> CreateFolderAsync(string desiredName, CreationCollisionOption options)
        {
            return AsyncInfo.From(() =>
            {
                string path = StoragePath.Combine(Path, desiredName);
                if (Directory.Exists(path))
                {
                    if (options == CreationCollisionOption.FailIfExists)
                        throw new IOException("Cannot create a file when that file already exists.");
                    if (options == CreationCollisionOption.ReplaceExisting)
                        Directory.Delete(path, true);
                    if (options == CreationCollisionOption.GenerateUniqueName)
                        path = UniqueName(path);
                }
                Directory.CreateDirectory(path);
                return new StorageFolder(path);
            });
        }

        public IAsyncOperation<IReadOnlyList<StorageFile>> GetFilesAsync()
        {
            return AsyncInfo.From<IReadOnlyList<StorageFile>>(() =>
                Directory.GetFiles(Path).OrderBy(f => f, StringComparer.Ordinal).Select(f => new StorageFile(f)).ToList());
        }

        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            // The option is ignored, and the folder with everything in it is removed permanently;
            // WinRT's Default option may send it to the Recycle Bin instead.
            return AsyncInfo.From(() => Directory.Delete(Path, true));
        }

        private static string UniqueName(string path)
        {
            string dir = System.IO.Path.GetDirectoryName(path);
            string name = System.IO.Path.GetFileNameWithoutExtension(path);
            string ext = System.IO.Path.GetExtension(path);
            for (int i = 2; ; i++)
            {
                string candidate = System.IO.Path.Combine(dir, name + " (" + i + ")" + ext);
                if (!File.Exists(candidate) && !Directory.Exists(candidate))
                    return candidate;
            }
        }
    }

    public sealed class StorageFile : IStorageFile
    {
        internal StorageFile(string path) { Path = path; }

        public string Name => System.IO.Path.GetFileName(Path);
        public string Path { get; }

        public IAsyncOperation<IRandomAccessStream> OpenAsync(FileAccessMode accessMode)
        {
            return AsyncInfo.From<IRandomAccessStream>(() =>
            {
                var stream = accessMode == FileAccessMode.Read
                    ? new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete)
                    : new FileStream(Path, FileMode.Open, FileAccess.ReadWrite, FileShare.Read | FileShare.Delete);
                return new FileRandomAccessStream(stream);
            });
        }

        /// <summary>
        /// As with folders, the option is ignored, and the file is always deleted permanently.
        /// </summary>
        public IAsyncAction DeleteAsync(StorageDeleteOption option)
        {
            return AsyncInfo.From(() =>
            {
                if (!File.Exists(Path))
                    throw new FileNotFoundException("The system cannot find the file specified.", Path);
                File.Delete(Path);
            });
        }

        public IAsyncOperation<StorageFile> CopyAsync(IStorageFolder destinationFolder, string desiredNewName, NameCollisionOption option)
        {
            return AsyncInfo.From(() =>
            {
                // GenerateUniqueName is not handled. Like FailIfExists, it opens the target with
                // CreateNew, which throws IOException when the target exists, whereas WinRT would
                // pick a new name.
                string target = StoragePath.Combine(destinationFolder.Path, desiredNewName);
                // As WinRT, the source is read with others' readers and writers allowed (a file the
                // app holds open for ReadWrite can be copied).
                using (var source = new FileStream(Path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
                using (var copy = new FileStream(target, option == NameCollisionOption.ReplaceExisting ? FileMode.Create : FileMode.CreateNew))
                    source.CopyTo(copy);
                return new StorageFile(target);
            });
        }
    }

    public static class FileIO
    {
        public static IAsyncAction WriteBytesAsync(IStorageFile file, byte[] buffer)
        {
            return AsyncInfo.From(() => File.WriteAllBytes(file.Path, buffer));
        }

        public static IAsyncOperation<IBuffer> ReadBufferAsync(IStorageFile file)
        {
            return AsyncInfo.From<IBuffer>(() =>
            {
                byte[] data = File.ReadAllBytes(file.Path);
                return new Streams.Buffer(data, 0, (uint)data.Length, (uint)data.Length);
            });
        }
    }
}

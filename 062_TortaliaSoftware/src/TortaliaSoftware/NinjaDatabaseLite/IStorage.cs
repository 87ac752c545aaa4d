using System;
using System.IO;
namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Storage back end contract. Paths passed in are joined with the platform separator by the shown
    /// implementations, and GetFileNames returns paths already prefixed with the directory.
    /// </summary>
    public interface IStorage : IDisposable
    {
        string StorageDirectory { get; set; }
        void CopyDirectory(string source, string dest);
        void DeleteDirectory(string dir);
        IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);
        void CopyStream(IStorageStream input, IStorageStream output);
        void DeleteFile(string file);
        bool DirectoryExists(string path);
        bool FileExists(string path);
        void CreateDirectory(string path);
        string[] GetDirectoryNames(string path);
        string[] GetFileNames(string path);
        byte[] GetFileBytes(string filePath);
        void SaveFileBytes(byte[] data, string fileName);
    }
}

using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// An interface that defines methods each of the custom storages must have
    /// </summary>
    public interface IStorage : IDisposable
    {
        /// <summary>
        /// Copy a directory and its underlying files from a source to a destination directory
        /// </summary>
        /// <param name="source">Source directory</param>
        /// <param name="dest">Destination directory</param>
        void CopyDirectory(string source, string dest);

        /// <summary>
        /// Delete a directory
        /// </summary>
        /// <param name="dir">Path of the directory</param>
        void DeleteDirectory(string dir);

        /// <summary>
        /// Create a stream that can be used to read and write data
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);

        /// <summary>
        /// Copy a stream from one object to another
        /// </summary>
        /// <param name="input">Stream to read from</param>
        /// <param name="output">Stream to write to</param>
        void CopyStream(IStorageStream input, IStorageStream output);

        /// <summary>
        /// Delete a file fromm storage
        /// </summary>
        /// <param name="file">Full path of the file on disk</param>
        void DeleteFile(string file);

        /// <summary>
        /// Check if a directory exists
        /// </summary>
        /// <param name="path">Directory path on the disk</param>
        /// <returns></returns>
        bool DirectoryExists(string path);

        /// <summary>
        /// Check if a file exists
        /// </summary>
        /// <param name="path">Full path to the file on disk</param>
        /// <returns></returns>
        bool FileExists(string path);

        /// <summary>
        /// Create a directory on disk
        /// </summary>
        /// <param name="path">Path to create</param>
        void CreateDirectory(string path);
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.IO;

    /// <summary>
    /// All file access goes through this interface so the database can run on other storage, and
    /// implementations are disposable.
    /// </summary>
    public interface IStorage : IDisposable
    {
        /// <summary>
        /// Copy all files from directory to directory
        /// </summary>
        void CopyDirectory(string source, string dest);

        /// <summary>
        /// Delete a directory including all sub-directories
        /// </summary>
        void DeleteDirectory(string dir);

        /// <summary>
        /// Create a new IStorageStream
        /// </summary>
        IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess);

        /// <summary>
        /// Copy the input stream to the output strem
        /// </summary>
        void CopyStream(IStorageStream input, IStorageStream output);

        /// <summary>
        /// Delete the specified file
        /// </summary>
        void DeleteFile(string file);
        
        /// <summary>
        /// Does the specified directory exist?
        /// </summary>
        bool DirectoryExists(string path);
        
        /// <summary>
        /// Does the specified file exist
        /// </summary>
        bool FileExists(string path);
        
        /// <summary>
        /// Create a new directory
        /// </summary>
        void CreateDirectory(string path);
    }
}

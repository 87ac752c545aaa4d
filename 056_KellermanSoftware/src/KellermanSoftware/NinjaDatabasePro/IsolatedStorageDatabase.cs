#if !WINDOWS_PHONE
using System;
using System.IO;
using KellermanSoftware.NinjaDatabasePro;
using System.IO.IsolatedStorage;
using System.Linq;
using Caching.Internal;
namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Saves content in Isolated Storage
    /// </summary>
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        /// <summary>
        /// Delete a file
        /// </summary>
        /// <param name="file">File to delete</param>
        public void DeleteFile(string file)
        {
            storageFile.DeleteFile(file);
        }
        /// <summary>
        /// Determines if a directory exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
        {
            return storageFile.DirectoryExists(path);
        }

        /// <summary>
        /// Determines if a file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {
            return storageFile.FileExists(path);
        }
        /// <summary>
        /// Create a directory
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            storageFile.CreateDirectory(path);
        }
        /// <summary>
        /// Creates a new stream
        /// </summary>
        /// <param name="path">Path such as "table.bin"</param>
        /// <param name="fileMode">FileMode</param>
        /// <param name="fileAccess">FileAccess</param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            return new ErrorMessages(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copy the files of a directory to another directory
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            //source directory should exist
            string[] sourceDirectories = storageFile.GetDirectoryNames(sourceDir); //if this is not found, we should give an error.
            if (sourceDirectories.Length == 0) throw new NinjaDbProException(sourceDir + " does not exist in IsolatedStorage");

            //if destination doesn't exist, create it
            string[] destinationdirectory = storageFile.GetDirectoryNames(destDir);
            if (!destinationdirectory.Contains(destDir)) storageFile.CreateDirectory(destDir);

            string[] files = storageFile.GetFileNames(Path.Combine(sourceDir, "*"));
            //Copy All the Files
            foreach (var file in files)
            {
                string sourcefileName = Path.Combine(sourceDir, file);
                using (IStorageStream fromStream = StreamFactory(sourcefileName, FileMode.Open, FileAccess.Read))
                {
                    string destfileName = Path.Combine(destDir, file);
                    using (IStorageStream toStream = StreamFactory(destfileName, FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(fromStream, toStream);
                    }
                }
            }            
        }

        /// <summary>
        /// Delete a directory and the files in it
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteDirectory(string dir)
        {
            var str = storageFile.GetFileNames(Path.Combine(dir, "*"));
            foreach(var st in str)
            {
                storageFile.DeleteFile(Path.Combine(dir, st));
            }
            storageFile.DeleteDirectory(dir);
        }

        /// <summary>
        /// Dispose of module
        /// </summary>
        public void Dispose()
        {
            storageFile.Dispose();
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public IsolatedStorageDatabase()
        {
            storageFile = (IsolatedStorageFile)IsolatedStorageFile.GetUserStoreForApplication();
        }
    }
}
#endif

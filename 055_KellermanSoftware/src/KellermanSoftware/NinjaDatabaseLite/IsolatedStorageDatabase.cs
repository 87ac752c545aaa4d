using System;
using System.IO;
using System.IO.IsolatedStorage;

using System.Linq;



namespace KellermanSoftware.NinjaDatabaseLite
{
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        private string _dir;
        /// <summary>
        /// One store per instance, opened at construction; every member below works through it
        /// until Dispose releases it.
        /// </summary>
        private IsolatedStorageFile _store = IsolatedStorageFile.GetUserStoreForApplication();

        /// <summary>
        /// The location of all files
        /// </summary>
        public string StorageDirectory
        {
            get
            {
                return _dir;
            }
            set
            {
                _dir = value as string;
            }
        }

        /// <summary>
        /// Deletes an existing file
        /// </summary>
        /// <param name="file"></param>
        public void DeleteFile(string file)
        {
            _store.DeleteFile(file);
        }

        /// <summary>
        /// Determines if a directory exists
        /// </summary>
        /// <param name="path">Relative path to the directory, prefix the path with . to start search from current directory</param>
        /// <returns></returns>
        public bool DirectoryExists(string path)
        {
            return _store.DirectoryExists(path);
        }

        /// <summary>
        /// Determines if a file exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool FileExists(string path)
        {

            return _store.FileExists(path);


        }

        /// <summary>
        /// Creates a directory for database files
        /// </summary>
        /// <param name="path"></param>
        public void CreateDirectory(string path)
        {
            _store.CreateDirectory(path);
        }

        /// <summary>
        /// Opens a stream
        /// </summary>
        /// <param name="path"></param>
        /// <param name="fileMode"></param>
        /// <param name="fileAccess"></param>
        /// <returns></returns>
        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            // Each call opens a new stream, and the caller must dispose it to release the file.
            return new IsolatedStorageAdapter(path, fileMode, fileAccess);
        }

        /// <summary>
        /// Copies a directory from one place to another (one level deep only)
        /// </summary>
        /// <param name="sourceDir"></param>
        /// <param name="destDir"></param>
        public void CopyDirectory(string sourceDir, string destDir)
        {
            // When nothing in the store matches sourceDir, the source is treated as missing and
            // the copy stops before anything is created.
            if (GetDirectoryNames(sourceDir).Length <= 0)
            {
                throw new Exception("Directory does not exist: " + sourceDir);
            }


            if (!GetDirectoryNames(destDir).Contains(destDir))
            {
                //Create the directory if it does not exist
                CreateDirectory(destDir);
            }


            // The trailing slash lists the files inside sourceDir rather than entries matching its
            // name; subfolders are not copied.
            var fileSet = GetFileNames(sourceDir + "/");
            foreach (var fileName in fileSet)
            {


                var srcFile = sourceDir + "/" + fileName;
                var destFile = destDir + "/" + fileName;

                // FileMode.Create truncates any existing destination file. Both streams are
                // disposed even if the copy throws partway through.
                using (var srcFileHandle = StreamFactory(srcFile, FileMode.Open, FileAccess.Read))
                using (var destFileHandle = StreamFactory(destFile, FileMode.Create, FileAccess.Write))
                {
                    CopyStream(srcFileHandle, destFileHandle);
                }


            }


        }

        /// <summary>
        /// Deletes a directory (one level only)
        /// </summary>
        /// <param name="dir"></param>
        public void DeleteDirectory(string dir)
        {
            // Isolated storage only deletes empty directories, so the files and child folders are removed
            // before the parent at the end of this method.
            var files = GetFileNames(dir + "/");
            foreach (var fileName in files)
            {
                _store.DeleteFile(dir + "/" + fileName);
            }

            var folders = GetDirectoryNames(dir + "/") as string[];

            for (int i = 0; i < folders.Length; i++)
            {
                var file = folders[i];
                _store.DeleteDirectory(dir + "/" + file);
            }

            _store.DeleteDirectory(dir);

        }

        /// <summary>
        /// Gets all directories in the specified directory (one level only)
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public string[] GetDirectoryNames(string path)
        {
            return _store.GetDirectoryNames(path);
        }

        /// <summary>
        /// Gets all files in the specified directory (does not recurse sub-directories)
        /// </summary>
        /// <param name="path">The directory path to find files in</param>
        /// <returns></returns>
        public string[] GetFileNames(string path)
        {
            return _store.GetFileNames(path);
        }



        /// <summary>
        /// Gets a byte array containing a files contents
        /// </summary>
        /// <param name="filePath"></param>
        /// <returns></returns>
        public byte[] GetFileBytes(string filePath)
        {
            return LoadBytesFromAFile(filePath);
        }

        /// <summary>
        /// Save bytes to an existing file
        /// </summary>
        /// <param name="data"></param>
        /// <param name="fileName"></param>
        public void SaveFileBytes(byte[] data, string fileName)
        {
            SaveBytes(data, fileName);
        }

        private byte[] LoadBytesFromAFile(string fileName)
        {
            using (IStorageStream source = this.StreamFactory(fileName, FileMode.Open, FileAccess.Read))
            {
                using (var stream = new MemoryStream())
                {
                    // Reads in 4096-byte chunks until Read returns 0. For example, a 10000-byte
                    // file takes three reads of 4096, 4096 and 1808 bytes, and an empty file
                    // yields an empty array.
                    byte[] buffer = new byte[4096];
                    int byteCount;
                    while ((byteCount = source.Read(buffer, 0, 4096)) > 0)
                        stream.Write(buffer, 0, byteCount);
                    stream.Seek(0L, SeekOrigin.Begin);
                    return stream.ToArray();
                }
            }
        }

        private void SaveBytes(byte[] data, string fileName)
        {
            // FileMode.Create replaces the whole file, so the result holds exactly data.Length
            // bytes and any longer old content is lost. An empty array leaves an empty file.
            using (IStorageStream source = this.StreamFactory(fileName, FileMode.Create, FileAccess.Write))
            {
                source.Write(data, 0, data.Length);
            }
        }

        /// <summary>
        /// Releases resources
        /// </summary>
        public void Dispose()
        {
            // The store is not reopened, so the instance must not be used after this call.
            _store.Dispose();
        }
    }
}

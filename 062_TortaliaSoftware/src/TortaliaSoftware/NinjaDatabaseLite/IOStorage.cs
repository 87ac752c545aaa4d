/*
 * Implements IStorage over the ordinary file system with System.IO. Directory, file and stream
 * calls go straight to Directory, File and FileStream, and streams are wrapped in IOStorageStream
 * so callers only see IStorageStream. CopyDirectory is built from GetFileNames, StreamFactory and
 * CopyStream: it lists the source files, opens each one for reading and a file of the same name
 * for creation, then copies in 1 KB chunks. Listings are joined again with Path.Combine, so
 * results carry the directory prefix the caller passed in.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace TortaliaSoftware.NinjaDatabaseLite
{
    /// <summary>
    /// Storage object for all other platforms 
    /// </summary>
    public class IOStorage : IStorage
    {
        #region IStorage Members

        /// <summary>
        /// Disk back end. Paths are joined with the platform's separator.
        /// </summary>
        public void CopyDirectory(string source, string dest)
        {
            //If the directory exists, destroy it and start over
            if (Directory.Exists(dest))
            {
                // The recursive delete clears the old copy, so the destination ends up holding
                // only the files from source; nothing is merged.
                Directory.Delete(dest, true);
            }

            // Only top-level files are listed, so subfolders of source are not copied. If source
            // is missing this throws, and by then an existing dest has already been deleted.
            string[] files = this.GetFileNames(source);
            Directory.CreateDirectory(dest);

            foreach (string fileName in files)
            {
                // Path.GetFileName strips the prefix that GetFileNames added, so "src/a.dat" is
                // opened as Path.Combine(source, "a.dat").
                IStorageStream inputStream = this.StreamFactory(Path.Combine(source, Path.GetFileName(fileName)), FileMode.Open, FileAccess.Read);
                IStorageStream outputStream = this.StreamFactory(Path.Combine(dest, Path.GetFileName(fileName)), FileMode.Create, FileAccess.Write);
                CopyStream(inputStream, outputStream);
                // Disposing the output closes its FileStream, which writes any buffered bytes to
                // disk.
                outputStream.Dispose();
                inputStream.Dispose();
            }
        }

        public void DeleteDirectory(string dir)
        {
            // Recursive, so the files and subfolders go with the directory.
            Directory.Delete(dir, true);
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            // This FileStream constructor uses the default FileShare.Read, so other readers can
            // open the file but other writers cannot.
            IStorageStream returnStream = new IOStorageStream(new FileStream(path, fileMode, fileAccess));
            return returnStream;
        }

        public void CopyStream(IStorageStream input, IStorageStream output)
        {
            byte[] buffer = new byte[1024];
            int bytes;

            // Reads until Read returns 0. A 2500-byte file takes reads of 1024, 1024 and 452
            // bytes, then a fourth read that returns 0. Copying starts at each stream's current
            // position, and neither stream is rewound.
            while ((bytes = input.Read(buffer, 0, buffer.Length)) > 0)
                output.Write(buffer, 0, bytes);
        }

        public void DeleteFile(string file)
        {
            // A missing file is a no-op rather than an error.
            if (File.Exists(file))
                File.Delete(file);
        }

        public bool DirectoryExists(string path)
        {
            return Directory.Exists(path);
        }

        public bool FileExists(string path)
        {
            return File.Exists(path);
        }

        public void CreateDirectory(string path)
        {
            // NinjaDBUtility calls Directory.CreateDirectory, which does nothing if the directory
            // already exists.
            NinjaDBUtility.CreateDirectory(path);
        }

        public string[] GetDirectoryNames(string path)
        {
            string searchPattern="*";
            string[] directories;

            directories = Directory.GetDirectories(path, searchPattern);

            for (int i = 0; i < directories.Length; i++)
            {
                // For example, path "db" and entry "db/users" give Path.Combine("db", "users"),
                // which keeps the caller's form of the prefix.
                directories[i] = Path.Combine(path, Path.GetFileName(directories[i]));
            }

            return directories;
        }

        public string[] GetFileNames(string path)
        {
            string[] directories;
            string searchPattern="*";

            directories = Directory.GetFiles(path, searchPattern);

            for (int i = 0; i < directories.Length; i++)
            {
                directories[i] = Path.Combine(path, Path.GetFileName(directories[i]));
            }
            
            return directories;
        }
        #endregion

        public byte[] GetFileBytes(string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            byte[] data;
            FileStream fs;
            using (fs = fi.OpenRead())
            {
                // The array is sized from the file length and filled by a single Read call.
                data = new byte[fs.Length];
                fs.Read(data, 0, (int)fs.Length);
            }
            fs.Close();

            return data;
        }

        public string StorageDirectory { get; set; }

        public void SaveFileBytes(byte[] data, string fileName)
        {
            string fileDirectory = Path.GetDirectoryName(fileName);

            // Parent folders are created first so that opening the FileStream does not fail on a
            // missing directory.
            if (!Directory.Exists(fileDirectory))
                Directory.CreateDirectory(fileDirectory);

            // FileMode.Create truncates an existing file, so afterwards the file holds exactly
            // data.
            using (FileStream fileStream = new FileStream(fileName,FileMode.Create))
            {
                fileStream.Write(data, 0, data.Length);
            }
        }

        public IOStorage()
        {
            StorageDirectory = ConfigurationLite.StorageDiretory;
        }

        #region IDisposable Members

        public void Dispose()
        {
        }

        #endregion
    }
}

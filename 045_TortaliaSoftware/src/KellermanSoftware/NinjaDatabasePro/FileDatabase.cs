/*
 * Implements the storage operations over the ordinary file system, mostly as direct calls to File
 * and Directory. CopyDirectory builds on the class's own DirectoryExists, CreateDirectory and
 * StreamFactory, then hands each pair of open streams to the inherited CopyStream.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class FileDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        //storage functions
        public void DeleteFile(string file)
        {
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
            Directory.CreateDirectory(path);
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            IStorageStream fs = new FileStorageStream(path, fileMode, fileAccess);
            return fs;
        }

        public void CopyDirectory(string sourceDir, string destDir)
        {

            if (!DirectoryExists(sourceDir))
            {
                throw new NinjaDbProException(sourceDir + " directory does not exist.");
            }

            if (!DirectoryExists(destDir))
            {
                CreateDirectory(destDir);
            }

            // Directory.GetFiles lists only the top level, so subdirectories and their contents
            // are not copied; it returns full paths, hence GetFileName to build each target.
            string[] files = Directory.GetFiles(sourceDir);

            foreach (string file in files)
            {
                using (IStorageStream fsSource = StreamFactory(file, FileMode.Open, FileAccess.Read))
                {
                    string destPath = Path.Combine(destDir, Path.GetFileName(file));
                    // FileMode.Create overwrites any file of the same name already in the
                    // destination.
                    using (IStorageStream fsDest = StreamFactory(destPath, FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(fsSource, fsDest);
                    }
                }
            }
        }

        public void DeleteDirectory(string dir)
        {
            // The true flag removes contents recursively; without it a non-empty directory throws.
            Directory.Delete(dir, true);
        }

        public void Dispose()
        {
            
        }
    }
}

/*
 * Implements the same storage operations as the file-system version, but inside the user's
 * isolated store for the application domain. The constructor opens that store once, and every
 * method works through it, so Dispose must come last. Copying and deleting list files with a
 * wildcard pattern. Because the store returns bare names, each one is combined with its directory
 * again.
 */
using System;
using System.IO.IsolatedStorage;
using System.IO;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class IsolatedStorageDatabase : BaseStorageLogic, IStorage, IDisposable
    {
        IsolatedStorageFile iso_file;

        //storage functions
        public void DeleteFile(string file)
        {
            iso_file.DeleteFile(file);
        }

        public bool DirectoryExists(string path)
        {
            // GetDirectoryNames treats path as a search pattern, so this is true when any
            // directory matches it.
            return iso_file.GetDirectoryNames(path).Length > 0;
        }

        public bool FileExists(string path)
        {
            return iso_file.GetFileNames(path).Length > 0;
        }

        public void CreateDirectory(string path)
        {
            iso_file.CreateDirectory(path);
        }

        public IStorageStream StreamFactory(string path, FileMode fileMode, FileAccess fileAccess)
        {
            IStorageStream iss = new IsolatedStream(path, fileMode, fileAccess);
            return iss;
        }

        public void CopyDirectory(string sourceDir, string destDir)
        {

            if (iso_file.GetDirectoryNames(sourceDir).Length == 0)
            {
                throw new NinjaDbProException(sourceDir + " directory does not exist.");
            }

            if (!(iso_file.GetDirectoryNames(destDir).Contains(destDir)))
            {
                iso_file.CreateDirectory(destDir);
            }

            // Only files directly in sourceDir are listed; subdirectories are not copied.
            string[] files = iso_file.GetFileNames(Path.Combine(sourceDir, "*.*"));

            foreach (string file in files)
            {
                string sourcePath = Path.Combine(sourceDir, file);
                using (IStorageStream isoSource = StreamFactory(sourcePath, FileMode.Open, FileAccess.Read))
                {
                    string destPath = Path.Combine(destDir, file);
                    using (IStorageStream isoDest = StreamFactory(destPath, FileMode.Create, FileAccess.Write))
                    {
                        CopyStream(isoSource, isoDest);
                    }
                }
            }
        }

        public void DeleteDirectory(string dir)
        {
            // IsolatedStorageFile.DeleteDirectory requires an empty directory, so the files are
            // deleted first; nested directories are not removed.
            string[] files = iso_file.GetFileNames(Path.Combine(dir, "*.*"));

            foreach (string file in files)
            {
                iso_file.DeleteFile(Path.Combine(dir, file));
            }
            iso_file.DeleteDirectory(dir);
        }

        public void Dispose()
        {
            this.iso_file.Dispose();
        }

        public IsolatedStorageDatabase()
            : base()
        {
            // The store is scoped to the current user and the application domain identity.
            this.iso_file = System.IO.IsolatedStorage.IsolatedStorageFile.GetUserStoreForDomain();
        }

    }
}

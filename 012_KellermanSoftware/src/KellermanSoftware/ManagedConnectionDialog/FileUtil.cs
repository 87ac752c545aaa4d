/*
 * Provides small path helpers: one gets the file-name part of a path, and one gets the
 * application's base directory with exactly one trailing directory separator, added by PathSlash.
 */
using System;
using System.IO;

namespace KellermanSoftware.ManagedConnectionDialog
{
    public static class FileUtil
    {

        public static string ExtractFileName(string sFullPath) 
        {
            return Path.GetFileName(sFullPath);
        }

        #region GetCurrentDirectory
        public static string GetCurrentDirectory()
        {
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }
        #endregion

        public static string PathSlash(string path)
        {
            string slash = Convert.ToString(Path.DirectorySeparatorChar);
            // An empty path comes back empty rather than as a bare separator; a null path throws
            // here when Length is read.
            if (path.Length == 0) return path;
            if (path.EndsWith(slash)) return path;
            return path + slash;
        }

    }
}

/*
 * Small file and conversion helpers for the licensing code. Most of them pass straight through to
 * KellermanSoftware.Common. PathSlash adds the platform directory separator to a non-empty path
 * that lacks one, so callers can append file names directly. GetCurrentDirectory uses it on the
 * application base directory.
 */
using System;
using System.IO;

namespace KellermanSoftware.Licensing
{
    internal static class Util
    {
        public static string GetCurrentDirectory()
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            return PathSlash(baseDirectory);
        }

        public static string PathSlash(string path)
        {
            var str = System.Convert.ToString(DirectorySeparatorChar);

            // An empty path stays empty instead of becoming a bare separator, which would point at
            // the root.
            if (path.Length == 0)
            {
                return path;
            }

            // A path that already ends in the separator is returned unchanged, so calling this
            // twice never doubles the separator.
            if (path.EndsWith(str))
            {
                return path;
            }
            return path + str;
        }

        public static char DirectorySeparatorChar
        {
            get { return Path.DirectorySeparatorChar; }
        }

        public static bool Writable(string path)
        {
           return KellermanSoftware.Common.FileUtil.Writable(path);
        }        

        public static DateTime cDate(object value)
        {
           return KellermanSoftware.Common.ConvertUtil.cDate(value);
        }

        public static int cInt(object value)
        {
            return KellermanSoftware.Common.ConvertUtil.cInt(value);
        }

        public static string ExtractPath(string fullPath)
        {
            return KellermanSoftware.Common.FileUtil.ExtractPath(fullPath);
        }
    }
}

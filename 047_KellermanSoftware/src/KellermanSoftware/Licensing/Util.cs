/*
 * Internal shortcuts for the licensing code: file and conversion calls are forwarded unchanged to
 * FileUtil and ConvertUtil, and directory paths gain a trailing separator.
 */
using KellermanSoftware.Common;
using System;
using System.IO;

namespace KellermanSoftware.Licensing
{
    internal static class Util
    {
        public static bool Writable(string path)
        {
            return FileUtil.Writable(path);
        }

        public static DateTime cDate(object value)
        {
            return ConvertUtil.cDate(value);
        }

        public static Int32 cInt(object value)
        {
            return ConvertUtil.cInt(value);
        }

        public static string ExtractPath(string fullPath)
        {
            return FileUtil.ExtractPath(fullPath);
        }

        /// <summary>
        /// The result ends in a separator, so callers can append a file name directly.
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string PathSlash(string path)
        {
            string slash = Convert.ToString(Path.DirectorySeparatorChar);
            // An empty path is returned as is rather than being turned into a lone separator.
            if (path.Length == 0) return path;
            if (path.EndsWith(slash)) return path;
            return path + slash;
        }
    }
}

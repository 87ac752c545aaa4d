/*
 * Supplies path helpers for the licensing code, making directory strings end in the platform
 * separator, and forwards writability checks, path extraction and date and integer conversion to
 * FileUtil and ConvertUtil.
 */
using System;
using System.IO;
using KellermanSoftware.Common;

namespace KellermanSoftware.Licensing
{
    internal static class Util
    {
        public static string GetCurrentDirectory()
        {
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string PathSlash(string path)
        {
            string separator = Convert.ToString(Path.DirectorySeparatorChar);

            // Empty input is returned as is instead of becoming a bare separator, while a null
            // path throws when Length is read.
            if (path.Length == 0)
                return path;

            if (path.EndsWith(separator))
                return path;

            // With separator \, C:\App becomes C:\App\.
            return path + separator;
        }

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
    }
}

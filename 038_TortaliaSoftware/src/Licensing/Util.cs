using System;
using System.IO;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Helpers for paths, folders and value conversion
    /// </summary>
    static internal class Util
    {
        /// <summary>
        /// Returns true if the folder is writable
        /// </summary>
        public static bool Writable(string path)
        {
            return FileUtil.Writable(path);
        }

        /// <summary>
        /// Converts the value to a date
        /// </summary>
        public static DateTime cDate(object value)
        {
            return ConvertUtil.cDate(value);
        }

        /// <summary>
        /// Converts the value to an integer
        /// </summary>
        public static int cInt(object value)
        {
            return ConvertUtil.cInt(value);
        }

        public static string ExtractPath(string fullPath)
        {
            return FileUtil.ExtractPath(fullPath);
        }

        /// <summary>
        /// Returns the application base directory, ending with a slash
        /// </summary>
        public static string GetCurrentDirectory()
        {
            // BaseDirectory is normalised here so callers can append a file name directly.
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Add a slash (/ or \) at the end of the path if there is not one
        /// This puts the proper slash "\" or "/" in at the end of the path, depending on the OS
        /// </summary>
        public static string PathSlash(string path)
        {
            // DirectorySeparatorChar is "\" on Windows, so "C:\App" becomes "C:\App\".
            string delimiter = Convert.ToString(System.IO.Path.DirectorySeparatorChar);

            // An empty path is returned as is rather than becoming a lone separator, which would
            // point at the root.
            if (path.Length == 0)
                return path;

            // A path that already ends with the separator is left unchanged, so calling this twice
            // never doubles it.
            if (path.EndsWith(delimiter))
                return path;

            return path + delimiter;
        }
    }
}

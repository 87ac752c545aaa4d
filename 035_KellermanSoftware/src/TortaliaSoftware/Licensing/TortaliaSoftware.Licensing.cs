using System;
using System.IO;

namespace TortaliaSoftware.Licensing
{
    /// <summary>
    /// Thin wrappers; each member only forwards to the Common helpers or to PathSlash.
    /// </summary>
    internal static class Util
    {
        /// <summary>
        /// Attempts to use the IO object to validate you have access to the directory.
        /// </summary>
        public static bool Writable(string path)
        {
            return Common.FileUtil.Writable(path);
        }
        public static DateTime cDate(object value)
        {
            return Common.ConvertUtil.cDate(value);
        }

        public static int cInt(object value)
        {
            return Common.ConvertUtil.cInt(value);
        }

        public static string ExtractPath(string fullPath)
        {
            return Common.FileUtil.ExtractPath(fullPath);
        }
        /// <summary>
        /// Gets us the current working directory and makes sure there is a seperator at the end
        /// </summary>
        public static string GetCurrentDirectory()
        {
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }
        /// <summary>
        /// Puts a path seperator on the end of the path if it is needed
        /// </summary>
        /// <param name="path">The path</param>
        /// <returns>The path with a path seperator on the end
        /// </returns>
        public static string PathSlash(string path)
        {
            string seperator = Convert.ToString(System.IO.Path.DirectorySeparatorChar);

            // An empty path is returned as is, so it never becomes a bare separator; a null path
            // throws here.
            if (path.Length == 0)
                return path;

            if (path.EndsWith(seperator))
                return path;

            // For example, on Windows "C:\app" becomes "C:\app\".
            return path + seperator;

        }

    }
}

/*
 * Supplies small helpers for the licensing code. It returns the application base directory with a
 * trailing separator, and passes the remaining calls straight to the shared file and conversion
 * utilities, which do the actual work.
 */
using System;
using System.IO;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.Licensing
{
    internal static class Util
    {

        public static string GetCurrentDirectory()
        {
            // BaseDirectory is passed through PathSlash, so callers can append a file name to the
            // result directly.
            return PathSlash(AppDomain.CurrentDomain.BaseDirectory);
        }

        /// <summary>
        /// Adds a \ if it is not there
        /// </summary>
        /// <param name="path">Path to check</param>
        /// <returns></returns>
        public static string PathSlash(string path)
        {
            string slash = Convert.ToString(Path.DirectorySeparatorChar);

            // An empty path is returned unchanged, so a lone separator is never produced; a null
            // path is not handled and fails on Length.
            if (path.Length == 0)
                return path;
            else
            {
                // Only the platform separator is checked; on Windows, "C:\App" becomes "C:\App\"
                // and "C:\App\" is returned as is.
                if (path.EndsWith(slash))
                    return path;
                else
                    return path + slash;
            }
        }

        /// <summary>
        /// Can this path be written to?
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public static bool Writable(string path)
        {
            return FileUtil.Writable(path);
        }


        public static DateTime cDate(object value)
        {
            return ConvertUtil.cDate(value);
        }

        public static int cInt(object value)
        {
            return ConvertUtil.cInt(value);
        }

        public static string ExtractPath(string fullPath)
        {
            return FileUtil.ExtractPath(fullPath);
        }



    }
}

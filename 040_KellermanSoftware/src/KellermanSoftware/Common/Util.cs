/*
 * Provides file-system helpers. ExtractPath trims the file name from a path. Writable probes a
 * directory by creating and removing a scratch folder and file. GetCurrentDirectory returns the
 * application base folder with PathSlash applied, so callers can append file names to it directly.
 * The methods share no state apart from the lock that Writable takes around its probe.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Text;

namespace KellermanSoftware.Common
{
    /// <summary>
    ///     File utilities
    /// </summary>
    public static partial class Util
    {
        /// <summary>
        ///     A locking object
        /// </summary>
        private static readonly object _locker = new object();

        /// <summary>
        ///     Removes the file name.ext from a path
        /// </summary>
        /// <param name="fullPath">full path including file name</param>
        /// <returns>path only without the file name</returns>
        public static string ExtractPath(string fullPath)
        {
            // Only the empty string is rejected here, and it is reported with
            // ArgumentNullException even though the value is empty rather than null.
            if (fullPath.Length == 0)
            {
                throw new ArgumentNullException(nameof(fullPath));
            }

            // A path with no file name (it ends in a separator) or no extension is returned
            // unchanged and treated as a directory. For example, "C:\data\report.txt" gives
            // "C:\data", while "C:\data\logs" comes back as is.
            if (Path.GetFileName(fullPath).Length == 0 || Path.GetExtension(fullPath).Length == 0)
            {
                return fullPath;
            }

            return Path.GetDirectoryName(fullPath);
        }

        /// <summary>
        ///     Determines if we can write to the given directory
        /// </summary>
        /// <returns>true if we can write</returns>
        [SuppressMessage("Microsoft.Design", "CA1031:DoNotCatchGeneralExceptionTypes")]
        public static bool Writable(string path)
        {
            // The lock makes concurrent callers in this process take turns, so two probes never
            // create or delete the same scratch directory at once.
            lock (_locker)
            {
                string directory;
                string fileName;
                bool ok = false;

                if (path.Length == 0)
                {
                    throw new ArgumentNullException(nameof(path));
                }

                try
                {
                    directory = "TSTDIR";
                    fileName = Path.Combine(path, directory);

                    // A folder left over from an earlier interrupted probe is removed recursively,
                    // so the create and write that follow start clean.
                    if (Directory.Exists(fileName))
                    {
                        Directory.Delete(fileName, true);
                    }

                    Directory.CreateDirectory(fileName);
                    string newFile = Path.Combine(fileName, "TSTFILE.TXT");

                    StreamWriter writer = new StreamWriter(new FileStream(newFile, FileMode.OpenOrCreate),
                        Encoding.Default);
                    writer.Write("This is a test\n");
                    writer.Close();

                    // The file is deleted first because the non-recursive Directory.Delete that
                    // follows only succeeds on an empty folder.
                    File.Delete(newFile);
                    Directory.Delete(fileName);
                    ok = true;
                }
                catch
                {
                    // Any exception from the steps above counts as "not writable", whether it
                    // comes from permissions, a missing path or a locked file. The method never
                    // rethrows.
                    ok = false;
                }

                return ok;
            }
        }

        /// <summary>
		/// A fixed version of GetCurrentDirectory
		/// </summary>
		/// <returns>The current application path with a slash on the end</returns>
		public static string GetCurrentDirectory()
        {
            // AppContext.BaseDirectory is the folder the application was loaded from, which is
            // independent of the process working directory.
            return PathSlash(AppContext.BaseDirectory);
        }

        /// <summary>
        ///     Adds a path separator if needed
        /// </summary>
        /// <param name="path">The path to convert</param>
        /// <returns>The path with a new directory separator character</returns>
        public static string PathSlash(string path)
        {
            string slash = Convert.ToString(Path.DirectorySeparatorChar);

            // An empty path is returned unchanged, so the result is never a bare separator.
            if (path.Length == 0)
            {
                return path;
            }

            // For example, "C:\app" becomes "C:\app\", and "C:\app\" is returned unchanged.
            return path.EndsWith(slash) ? path : path + slash;
        }
    }
}

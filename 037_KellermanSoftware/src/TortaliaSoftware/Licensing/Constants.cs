/*
 * Helpers for the licensing code: one returns the application's base directory with a trailing
 * separator, and the others pass calls through to Common's file and conversion utilities. A second
 * namespace holds string key names.
 */
namespace TortaliaSoftware.Licensing
{
    static class Util
    {
        public static string GetCurrentDirectory()
        {
            return PathSlash(System.AppDomain.CurrentDomain.BaseDirectory);
        }

        public static string PathSlash(string path)
        {
            string charToAppend = System.Convert.ToString(System.IO.Path.DirectorySeparatorChar);
            // An empty path is returned unchanged, so it never becomes a bare separator. On
            // Windows, "C:\app" becomes "C:\app\", and "C:\app\" is returned as it is.
            if (path.Length == 0)
                return path;

            if (path.EndsWith(charToAppend))
                return path;

            return path + charToAppend;
        }

        public static bool Writable(string path)
        {
            return Common.FileUtil.Writable(path);
        }

        public static System.DateTime cDate(object value)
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

    }

 
}

namespace TortaliaSoftware.DatabaseSearcher
{
    /// <summary>
    /// Names of the keys under which the user name and license keys are stored.
    /// </summary>
    class Constants
    {
        public const string UserName = "LICENSE_USER_NAME";
        public const string DalLicense = "DAL_LICENSE_KEY";
        public const string ConfigLicense = "CONFIG_LICENSE_KEY";
        public const string ExcelLicense = "EXCEL_LICENSE_KEY";
    }
}

/*
 * Supplies path and conversion helpers: it returns the application base directory with a trailing
 * separator, and passes writability checks, date and integer conversion and path extraction on to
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
      string AppDir;
      AppDir = AppDomain.CurrentDomain.BaseDirectory;
      return PathSlash(AppDir);
    }

    /// <summary>
    /// Adds the platform separator only when it is missing, so on Windows "C:\App" becomes
    /// "C:\App\", while "C:\App\" and an empty string come back unchanged.
    /// </summary>
    public static string PathSlash(string path)
    {
      string strSlash = Convert.ToString(Path.DirectorySeparatorChar);

      if (path.Length == 0)
      {
        return path;
      }
      else if (path.EndsWith(strSlash))
      {
        return path;
      }
      else
      {
        return path + strSlash;
      }

    }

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

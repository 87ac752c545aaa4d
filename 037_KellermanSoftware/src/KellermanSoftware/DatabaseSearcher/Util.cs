/*
 * Returns the folder for the application's data files and creates it when needed. If the current
 * directory path contains Portable\App after its first character, the Portable\Data folder under
 * the same prefix is used; otherwise a vendor and application subfolder of the roaming
 * ApplicationData folder is used.
 */
using System;
using System.IO;
using KellermanSoftware.Common;

namespace KellermanSoftware.DatabaseSearcher
{
    public static class Util
    {
       public static string GetAppDataDirectory()
       {
            string contentDirectory = FileUtil.GetCurrentDirectory();

            //Support Portable Apps           
            var appIndex = contentDirectory.IndexOf("Portable\\App", StringComparison.Ordinal);
            if (appIndex > 0)
            {
                // Example: a current directory of C:\Tools\Portable\App\bin gives
                // C:\Tools\Portable\Data.
                string dataDir = contentDirectory.Substring(0, appIndex) + "Portable\\Data";
                Console.WriteLine(dataDir);

                if (!Directory.Exists(dataDir))
                    Directory.CreateDirectory(dataDir);

                return dataDir;
            }


            string LocalAppDirectory = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

            LocalAppDirectory = Path.Combine(LocalAppDirectory, "KellermanSoftware");
            LocalAppDirectory = Path.Combine(LocalAppDirectory, "DatabaseSearcher");
            if (!Directory.Exists(LocalAppDirectory))
                Directory.CreateDirectory(LocalAppDirectory);

            return LocalAppDirectory;         
       }
    }
}

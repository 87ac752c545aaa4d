/*
 * Finds the folder where the app keeps its data, creating it if it is missing.
 */
using System.IO;
using System.Windows.Forms;

namespace TortaliaSoftware.DatabaseSearcher.Logic
{
    public static class Util
    {
        #region app data dir

        public static string GetAppDataDirectory()
        {
            string dir = FileUtil.GetCurrentDirectory();
            // The match is ordinal and case-sensitive, and an index of 0 fails the check and falls
            // to the roaming path. For example, D:\Tools\Portable\App\Searcher gives
            // D:\Tools\Portable\Data.
            int index = dir.IndexOf("Portable\\App", System.StringComparison.Ordinal);
            if (index > 0)
            {
                string appDataDirectory = dir.Substring(0, index) + "Portable\\Data";
                System.Console.WriteLine(appDataDirectory);

                if (!Directory.Exists(appDataDirectory))
                {
                    Directory.CreateDirectory(appDataDirectory);
                }

                return appDataDirectory;
            }

            // Otherwise it uses the user's roaming application data folder plus
            // TortaliaSoftware\DatabaseSearcher, creating it when missing.
            string folder = System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            folder = Path.Combine(folder, "TortaliaSoftware");
            folder = Path.Combine(folder, "DatabaseSearcher");

            if (!Directory.Exists(folder))
            {
                Directory.CreateDirectory(folder);
            }

            return folder;

        }

        #endregion
    }
}

/*
 * Returns the data folder, creating it when needed. When the current directory contains
 * 'Portable\App' after its first character, the sibling 'Portable\Data' is used; for example,
 * 'D:\Tools\Portable\App\Bin' gives 'D:\Tools\Portable\Data'. Otherwise it uses a nested subfolder
 * of roaming application data.
 */
using System;
using System.IO;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.NetCodeGenerator.Logic
{
    public static class Util
    {
		public static string GetAppDataDirectory()
		{



			var folder = FileUtil.GetCurrentDirectory();
			var portableIndex = folder.IndexOf("Portable\\App", StringComparison.Ordinal);

			if (portableIndex > 0)
			{
				var portableFolder = folder.Substring(0, portableIndex) + "Portable\\Data";
				Console.WriteLine(portableFolder);

				if (!Directory.Exists(portableFolder))
				{
					Directory.CreateDirectory(portableFolder);
				}

				return portableFolder;
			}

			var folderPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

			folderPath = Path.Combine(folderPath, "TortaliaSoftware");

			folderPath = Path.Combine(folderPath, "NetCodeGenerator");

			if (!Directory.Exists(folderPath))
			{
				Directory.CreateDirectory(folderPath);
			}

			return folderPath;
		}
    }
}

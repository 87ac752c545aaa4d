using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Folder helpers of FileUtil.
	/// </summary>
	public static partial class FileUtil
	{
		/// <summary>
		/// The roaming application data folder of the user
		/// </summary>
		public static string GetAppDataDirectory()
		{
			return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
		}

		/// <summary>
		/// The folder that holds a folder (a separator at the end is ignored)
		/// </summary>
		public static string GetParentDirectory(string path)
		{
			return Path.GetDirectoryName(path.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
		}

		/// <summary>
		/// The drive letter of the program's folder; empty where paths have no drive letters
		/// </summary>
		public static string GetCurrentDriveLetter()
		{
			string root = Path.GetPathRoot(GetCurrentDirectory());
			return root.Length > 1 && root[1] == Path.VolumeSeparatorChar && Path.VolumeSeparatorChar != '/' ? root.Substring(0, 1) : string.Empty;
		}

		/// <summary>
		/// Strips a file name of illegal characters, keeping its spaces
		/// </summary>
		public static string FilterFileName(string fileName)
		{
			return FilterFileName(fileName, true);
		}

		/// <summary>
		/// Copies a folder tree, overwriting files, except the files that match one of the wildcard patterns (*.tt)
		/// </summary>
		public static void CopyDirectory(string sourceDirectory, string targetDirectory, List<string> excludePatterns)
		{
			var excluded = new HashSet<string>(excludePatterns.SelectMany(p => Directory.GetFiles(sourceDirectory, p, SearchOption.AllDirectories)));

			foreach (string file in Directory.GetFiles(sourceDirectory, "*", SearchOption.AllDirectories))
			{
				if (excluded.Contains(file))
					continue;

				string target = Path.Combine(targetDirectory, file.Substring(sourceDirectory.Length).TrimStart(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));
				Directory.CreateDirectory(Path.GetDirectoryName(target));
				File.Copy(file, target, true);
			}
		}
	}
}

using System.Diagnostics;
using System.IO;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Free file names and opening files (for 011's test generator).
	/// </summary>
	public static partial class FileUtil
	{
		/// <summary>
		/// The path itself when no file stands there, else the first free "name2.ext", "name3.ext"...
		/// </summary>
		public static string RenameIfFileExists(string path)
		{
			if (!File.Exists(path))
				return path;

			string directory = Path.GetDirectoryName(path);
			string name = Path.GetFileNameWithoutExtension(path);
			string extension = Path.GetExtension(path);
			string newPath;
			int index = 2;

			do
			{
				newPath = Path.Combine(directory, name + index + extension);
				index++;
			}
			while (File.Exists(newPath));

			return newPath;
		}

		/// <summary>
		/// Opens the file with the program associated with its type
		/// </summary>
		public static void OpenWithAssociatedEditor(string path)
		{
			ProcessUtil.Shell(path, string.Empty, ProcessWindowStyle.Normal, false);
		}
	}
}

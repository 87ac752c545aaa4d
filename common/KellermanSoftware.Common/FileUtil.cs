using System;
using System.IO;
using System.Text;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// File helpers (base: 003's and 012's FileUtil; ExtractPath, GetCurrentDirectory and PathSlash are 040's Util,
	/// ExtractFileName is 048's Util.ExtractFileName).
	/// </summary>
	public static partial class FileUtil
	{
		/// <summary>
		/// Removes the file name.ext from a path
		/// </summary>
		public static string ExtractPath(string fullPath)
		{
			return Util.ExtractPath(fullPath);
		}

		/// <summary>
		/// The file name.ext of a path
		/// </summary>
		public static string ExtractFileName(string sFullPath)
		{
			return Util.ExtractFileName(sFullPath);
		}

		/// <summary>
		/// Gets us the current working directory and makes sure there is a seperator at the end
		/// </summary>
		public static string GetCurrentDirectory()
		{
			return Util.GetCurrentDirectory();
		}

		/// <summary>
		/// Puts a path seperator on the end of the path if it is needed
		/// </summary>
		public static string PathSlash(string path)
		{
			return Util.PathSlash(path);
		}

		/// <summary>
		/// Strips a file name of illegal characters
		/// </summary>
		/// <param name="sFileName">The file name</param>
		/// <param name="allowSpaces">Allow spaces in the file name</param>
		/// <returns>A file name without any illegal characters</returns>
		public static string FilterFileName(string sFileName, bool allowSpaces)
		{
			StringBuilder sb = new StringBuilder(sFileName.Length);
			string sChar;
			string sBadChars = new string(Path.GetInvalidFileNameChars()) + new string(Path.GetInvalidPathChars())
					 + Path.VolumeSeparatorChar + Path.PathSeparator + Path.DirectorySeparatorChar + Path.AltDirectorySeparatorChar;

			for (int i = 0; i < sFileName.Length; i++)
			{
				sChar = sFileName.Substring(i, 1);

				if (!allowSpaces && sChar == " ")
					sChar = "_";

				if (sChar == "," || sChar == "'")
					sChar = "";
				else if (sBadChars.IndexOf(sChar, StringComparison.Ordinal) < 0)
				{
					sb.Append(sChar);
				}
			}

			return sb.ToString();
		}
	}
}

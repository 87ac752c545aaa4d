using System;
using System.IO;
using System.Linq;
using System.Text;


namespace KellermanSoftware.NetCachingLibrary
{
	/// <summary>
	/// Class for working with files/directories 
	/// </summary>
	internal static class FileUtil
	{
		/// <summary>
		/// Get the total size of all the files in the root and its sub-directories
		/// </summary>
		/// <param name="path">The root directory</param>
		/// <returns>The total size of the root and all it's descendents</returns>
		public static long GetSumOfFileSizeForPath(string path)
		{
			string[] files = Directory.GetFiles(path, "*.*", SearchOption.AllDirectories);
			long totalSize = 0;

			foreach (string file in files)
			{
				totalSize += GetFileSize(file);
			}

			return totalSize;
		}

		/// <summary>
		/// Get the total size of a file
		/// </summary>
		/// <param name="path">Name of the file</param>
		/// <returns>The size of the file</returns>
		public static long GetFileSize(string path)
		{
			return new FileInfo(path).Length;
		}

		/// <summary>
		/// A wrapper function to SetLastWriteTimeUtc funcion
		/// </summary>
		/// <param name="filePath">The physical file path</param>
		public static void TouchFile(string filePath)
		{
			if (File.Exists(filePath))
				File.SetLastWriteTimeUtc(filePath, DateTime.UtcNow);
		}

		/// <summary>
		/// Strips a file name of illegal characters
		/// </summary>
		/// <param name="sFileName">The file name</param>
		/// <returns>A file name without any illegal characters</returns>
		public static string FilterFileName(string sFileName)
		{
			return FilterFileName(sFileName, false);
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
			string sBadChars = "";
			int i;

			// Loop bound is GetUpperBound, which is the last index, with a strict less-than
			// comparison, so the last character of each invalid-character array is never added to
			// the bad set.
			for (i = 0; i < System.IO.Path.GetInvalidFileNameChars().GetUpperBound(0); i++)
			{
				sBadChars = sBadChars + System.IO.Path.GetInvalidFileNameChars()[i].ToString();
			}
			for (i = 0; i < System.IO.Path.GetInvalidPathChars().GetUpperBound(0); i++)
			{
				sBadChars = sBadChars + System.IO.Path.GetInvalidPathChars()[i].ToString();
			}

			// Separators are stripped too, so the result cannot contain volume or directory
			// separators.
			sBadChars = sBadChars + System.IO.Path.VolumeSeparatorChar.ToString()
					 + System.IO.Path.PathSeparator.ToString()
					 + System.IO.Path.DirectorySeparatorChar.ToString() + System.IO.Path.AltDirectorySeparatorChar.ToString();

			for (i = 0; i < sFileName.Length; i++)
			{
				sChar = sFileName.Substring(i, 1);

				if (!allowSpaces && sChar == " ")
					sChar = "_";

				// Commas and apostrophes are always dropped, even though they are valid in file
				// names.
				if (sChar == "," || sChar == "'")
					sChar = "";
				else if (sBadChars.IndexOf(sChar) < 0)
				{
					sb.Append(sChar);
				}
			}

			return sb.ToString();
		}

	}//end class
}

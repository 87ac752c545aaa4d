using System;
using System.IO;

namespace KellermanSoftware.Common
{
	public static partial class FileUtil
	{
		/// <summary>
		/// A new file name in the temp folder with the given extension (".txt").
		/// </summary>
		public static string GetTempFileName(string extension)
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
		}
	}
}

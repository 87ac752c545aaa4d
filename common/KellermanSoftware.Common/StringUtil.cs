using System;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// String helpers (base: 003's StringUtil; TakeOffEnd is 048's Util.TakeOffEnd).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// Removes a text from the end of a string.  Will not remove the middle of the string
		/// </summary>
		public static string TakeOffEnd(this string sIn, string sTakeOff)
		{
			return Util.TakeOffEnd(sIn, sTakeOff);
		}

		/// <summary>
		/// Returns the text after the last delimiter, or the whole text when it holds none
		/// </summary>
		public static string GetLastWord(string text, string delimiter)
		{
			int i = text.LastIndexOf(delimiter, StringComparison.Ordinal);
			return i < 0 ? text : text.Substring(i + delimiter.Length);
		}

		/// <summary>
		/// Returns the first characters of a string, or the whole string when it is shorter
		/// </summary>
		public static string Left(this string text, int length)
		{
			return text.Length <= length ? text : text.Substring(0, length);
		}
	}
}

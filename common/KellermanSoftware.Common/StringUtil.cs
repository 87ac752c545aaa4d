using System;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// String helpers (base: 003's StringUtil).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// Removes a text from the end of a string.  Will not remove the middle of the string
		/// </summary>
		public static string TakeOffEnd(this string sIn, string sTakeOff)
		{
			string sOut = sIn;
			if ((sIn.Length > 0) && sIn.EndsWith(sTakeOff))
				sOut = sIn.Substring(0, sIn.Length - sTakeOff.Length);
			return sOut;
		}

		/// <summary>
		/// Returns the text after the last delimiter, or the whole text when it holds none
		/// </summary>
		public static string GetLastWord(string text, string delimiter)
		{
			int i = text.LastIndexOf(delimiter, StringComparison.Ordinal);
			return i < 0 ? text : text.Substring(i + delimiter.Length);
		}
	}
}

using System;
using System.Globalization;
using System.Linq;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Word helpers of StringUtil (for 006's test generator).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// First letter of each word upper case, the others lower case
		/// </summary>
		public static string ProperCase(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return CultureInfo.InvariantCulture.TextInfo.ToTitleCase(text.ToLowerInvariant());
		}

		/// <summary>
		/// Keeps letters and digits only
		/// </summary>
		public static string RemoveNonAlphaNumeric(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return new string(text.Where(char.IsLetterOrDigit).ToArray());
		}

		/// <summary>
		/// Cuts the text from the start of the first "from" up to the end of the next "to" out of the text;
		/// the text is returned as it is when either is missing
		/// </summary>
		public static string CutMid(this string text, string from, string to)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			int start = text.IndexOf(from, StringComparison.Ordinal);
			if (start < 0)
				return text;

			int end = text.IndexOf(to, start + from.Length, StringComparison.Ordinal);
			if (end < 0)
				return text;

			return text.Remove(start, end + to.Length - start);
		}
	}
}

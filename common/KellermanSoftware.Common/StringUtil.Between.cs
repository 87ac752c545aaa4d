using System.Text.RegularExpressions;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Parsing helpers of StringUtil (base: 048's Util.StringBetween/StringAfter/StringBefore and 031's IsNumeric).
	/// </summary>
	public static partial class StringUtil
	{
		private static readonly Regex _numericRegex = new Regex(@"^\d+$", RegexOptions.Compiled);

		/// <summary>
		/// True when the text holds digits only
		/// </summary>
		public static bool IsNumeric(string input)
		{
			return input != null && _numericRegex.IsMatch(input);
		}

		/// <summary>
		/// Returns everything after one string and before another string
		/// </summary>
		public static string StringBetween(string sentence, string fromWord, string toWord)
		{
			return StringBefore(StringAfter(sentence, fromWord), toWord);
		}

		/// <summary>
		/// Returns everything in the string after a certain point
		/// </summary>
		public static string StringAfter(string sentence, string word)
		{
			int iIndex = sentence.IndexOf(word, System.StringComparison.Ordinal);
			return iIndex >= 0 ? sentence.Substring(iIndex + word.Length) : string.Empty;
		}

		/// <summary>
		/// Returns everything in the string before a certain point
		/// </summary>
		public static string StringBefore(string sentence, string word)
		{
			int iIndex = sentence.IndexOf(word, System.StringComparison.Ordinal);
			return iIndex >= 0 ? sentence.Substring(0, iIndex) : string.Empty;
		}
	}
}

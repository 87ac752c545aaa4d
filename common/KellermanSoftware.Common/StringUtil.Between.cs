using System.Text.RegularExpressions;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Parsing helpers of StringUtil (IsNumeric: 031's; StringBetween is 048's Util.StringBetween).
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
			return Util.StringBetween(sentence, fromWord, toWord);
		}
	}
}

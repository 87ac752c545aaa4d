namespace KellermanSoftware.Common
{
	/// <summary>
	/// Parsing helpers of StringUtil (IsNumeric is 031's Util.IsNumeric; StringBetween is 048's Util.StringBetween).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// True when the text holds digits only
		/// </summary>
		public static bool IsNumeric(string input)
		{
			return input != null && Util.IsNumeric(input);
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

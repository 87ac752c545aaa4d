using System.Linq;
using System.Text.RegularExpressions;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Casing helpers of StringUtil: names are split into words at spaces (and, by InsertSpaces,
	/// at case changes) and joined again in the casing asked for.
	/// </summary>
	public static partial class StringUtil
	{
		private static readonly Regex _wordStart = new Regex(@"(?<=[a-z])(?=[A-Z0-9])|(?<=[A-Z])(?=[A-Z][a-z])|(?<=[0-9])(?=[A-Za-z])", RegexOptions.Compiled);

		/// <summary>
		/// Adds spaces between words where they are missing: "XMLFileName2" gives "XML File Name 2";
		/// underscores and dashes become spaces
		/// </summary>
		public static string InsertSpaces(string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;

			string text = _wordStart.Replace(input.Replace("_", " ").Replace("-", " "), " ");
			return Regex.Replace(text, " {2,}", " ").Trim();
		}

		/// <summary>
		/// Each space-separated word with a capital first letter, joined: "order item" gives "OrderItem"
		/// </summary>
		public static string PascalCase(string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;

			return string.Concat(input.Split(new[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries)
				.Select(w => char.ToUpper(w[0]) + w.Substring(1)));
		}

		/// <summary>
		/// PascalCase with a lower-case first letter: "order item" gives "orderItem"
		/// </summary>
		public static string CamelCase(string input)
		{
			string pascal = PascalCase(input);
			return pascal.Length == 0 ? pascal : char.ToLower(pascal[0]) + pascal.Substring(1);
		}

		/// <summary>
		/// The digits of a text
		/// </summary>
		public static string ExtractNumbers(string value)
		{
			return Util.ExtractNumbers(value);
		}
	}
}

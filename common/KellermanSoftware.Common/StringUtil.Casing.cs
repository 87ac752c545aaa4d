using System;
using System.Globalization;
using System.Linq;
using System.Text;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Casing and word helpers of StringUtil (for 006's test generator).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// Splits a PascalCase, camelCase, underscored or dashed name into words: "CustomerID2" gives "Customer ID 2"
		/// </summary>
		public static string InsertSpaces(string input)
		{
			if (string.IsNullOrEmpty(input))
				return string.Empty;

			string text = input.Replace("_", " ").Replace("-", " ").Trim();
			var sb = new StringBuilder(text.Length * 2);

			for (int i = 0; i < text.Length; i++)
			{
				char c = text[i];
				if (i > 0 && c != ' ' && text[i - 1] != ' ')
				{
					char previous = text[i - 1];
					bool nextIsLower = i + 1 < text.Length && char.IsLower(text[i + 1]);
					bool startsWord = (char.IsUpper(c) && (char.IsLower(previous) || char.IsDigit(previous) || (char.IsUpper(previous) && nextIsLower)))
						|| (char.IsDigit(c) && !char.IsDigit(previous));
					if (startsWord)
						sb.Append(' ');
				}

				if (c != ' ' || text[i - 1] != ' ')
					sb.Append(c);
			}

			return sb.ToString();
		}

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
		/// Upper case first letter: "customer" gives "Customer"
		/// </summary>
		public static string ToPascalCase(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return char.ToUpperInvariant(text[0]) + text.Substring(1);
		}

		/// <summary>
		/// Lower case first letter: "Customer" gives "customer"
		/// </summary>
		public static string ToCamelCase(string text)
		{
			if (string.IsNullOrEmpty(text))
				return text;

			return char.ToLowerInvariant(text[0]) + text.Substring(1);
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

using System;
using System.Globalization;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Whether a text reads as a date or a decimal number (037's search terms and cell values).
	/// </summary>
	public static partial class StringUtil
	{
		public static bool IsDate(string input)
		{
			return !string.IsNullOrEmpty(input) && DateTime.TryParse(input, out _);
		}

		public static bool IsDecimal(string input)
		{
			return !string.IsNullOrEmpty(input) && decimal.TryParse(input, NumberStyles.Number, CultureInfo.CurrentCulture, out _);
		}
	}
}

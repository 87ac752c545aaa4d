using System;
using System.Collections.Generic;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Date and time helpers.
	/// </summary>
	public static class DateUtil
	{
		/// <summary>
		/// The first day (at midnight) of the week that holds the date, for weeks starting on startOfWeek
		/// </summary>
		public static DateTime StartOfWeek(this DateTime date, DayOfWeek startOfWeek)
		{
			int diff = (7 + (date.DayOfWeek - startOfWeek)) % 7;
			return date.Date.AddDays(-diff);
		}

		/// <summary>
		/// An elapsed time in words from its largest unit down, e.g. "2 mins, 1 sec, 15 ms"
		/// </summary>
		public static string MillisecondsToTimeLapse(long milliseconds)
		{
			TimeSpan ts = TimeSpan.FromMilliseconds(milliseconds);
			var parts = new List<string>();
			int[] values = { (int)ts.TotalDays, ts.Hours, ts.Minutes, ts.Seconds };
			string[] units = { "day", "hr", "min", "sec" };

			for (int i = 0; i < values.Length; i++)
			{
				if (values[i] > 0 || parts.Count > 0)
					parts.Add(values[i] + " " + units[i] + (values[i] == 1 ? "" : "s"));
			}

			parts.Add(ts.Milliseconds + " ms");
			return string.Join(", ", parts);
		}
	}
}

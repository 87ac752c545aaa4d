using System;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Date helpers.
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
	}
}

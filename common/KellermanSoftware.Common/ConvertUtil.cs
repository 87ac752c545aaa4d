using System;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Converts DBNull and other values to .NET intrinsic value types (base: 003's ConvertUtil).
	/// cStr and cGuid are also extension methods, as the callers use them.
	/// </summary>
	public static class ConvertUtil
	{
		public static object ChangeType(object value, Type conversionType)
		{
			return Convert.ChangeType(value, conversionType);
		}

		public static DateTime cDate(object value)
		{
			if (value is DateTime)
				return (DateTime)value;
			DateTime d = DateTime.MinValue;
			DateTime.TryParse(cStr(value), out d);
			return d;
		}

		public static string cStr(this object value)
		{
			if (value == null || value == DBNull.Value)
				return String.Empty;
			return value.ToString();
		}

		public static long cLong(object value)
		{
			long val = 0;
			long.TryParse(cStr(value), out val);
			return val;
		}

		public static int cInt(object value)
		{
			int val = 0;
			int.TryParse(cStr(value), out val);
			return val;
		}

		/// <summary>True for true, "true", "yes", "y" and non-zero numbers.</summary>
		public static bool cBool(object value)
		{
			if (value is bool)
				return (bool)value;
			string text = cStr(value).Trim().ToLower();
			if (text == "true" || text == "yes" || text == "y")
				return true;
			long number;
			return long.TryParse(text, out number) && number != 0;
		}

		public static Guid cGuid(this object value)
		{
			if (value is Guid)
				return (Guid)value;
			Guid guid;
			Guid.TryParse(cStr(value), out guid);
			return guid;
		}
	}
}

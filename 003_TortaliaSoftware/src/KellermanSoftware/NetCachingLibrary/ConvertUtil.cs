using System;


namespace KellermanSoftware.NetCachingLibrary
{
	/// <summary>
	/// Simple functions to convert DBNull to .NET intrinsic value types.
	/// Note: These are functions and not extension methods to add intellisense
	/// on IEntity "read[""]" values.
	/// </summary>
	internal static class ConvertUtil
	{

		/// <summary>
		/// Cast as byte
		/// </summary>
		/// <param name="value">The object to cast</param>
		/// <returns>The object cast to byte[]</returns>
		public static byte[] cBytes(object value)
		{
			if (value == null || value == DBNull.Value)
				return new byte[] { };
			else
			{
				try
				{
					// Non-byte[] values cause an invalid cast, which is caught and returned as an
					// empty array.
					return (byte[])value;
				}
				catch (Exception)
				{
					return new byte[] { };
				}
			}
		}

		/// <summary>
		/// Cast as System.DateTime
		/// </summary>
		/// <param name="value">The object to cast</param>
		/// <returns>The object cast to System.DateTime</returns>
		public static DateTime cDate(object value)
		{
			DateTime d = DateTime.MinValue;
			// On a parse failure TryParse sets the out value to DateTime.MinValue, so unparsable
			// input yields MinValue.
			DateTime.TryParse(ConvertUtil.cStr(value), out d);
			return d;
		}

		/// <summary>
		/// Cast as string
		/// </summary>
		/// <param name="value">The object to cast</param>
		/// <returns>The object cast to string</returns>
		public static string cStr(object value)
		{
			try
			{
				if (value == null)
					return String.Empty;
				else if (value == DBNull.Value)
					return String.Empty;
				else
				{
					return value.ToString();
				}
			}
			catch
			{
				return String.Empty;
			}
		}

		/// <summary>
		/// Cast as long
		/// </summary>
		/// <param name="value">The object to cast</param>
		/// <returns>The object cast to long</returns>
		public static long cLong(object value)
		{
			string str = ConvertUtil.cStr(value);
			long val = 0;
			// Non-numeric or out-of-range text yields 0, the same as a real zero.
			long.TryParse(str, out val);
			return val;
		}

	}
}

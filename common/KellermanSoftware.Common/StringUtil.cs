using System;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// String helpers (base: 003's StringUtil).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// Removes a text from the end of a string.  Will not remove the middle of the string
		/// </summary>
		public static string TakeOffEnd(this string sIn, string sTakeOff)
		{
			string sOut = sIn;
			if ((sIn.Length > 0) && sIn.EndsWith(sTakeOff))
				sOut = sIn.Substring(0, sIn.Length - sTakeOff.Length);
			return sOut;
		}
	}
}

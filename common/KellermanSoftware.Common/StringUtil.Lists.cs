using System;
using System.Collections.Generic;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// List and field helpers of StringUtil (GetField: 048's 1-based Util.GetField, one copy).
	/// </summary>
	public static partial class StringUtil
	{
		/// <summary>
		/// The items of the list, one a line
		/// </summary>
		public static string ListToString(List<string> list)
		{
			return string.Join(Environment.NewLine, list);
		}

		/// <summary>
		/// The field at the 1-based position of a text split by the separator; empty when there is none
		/// </summary>
		public static string GetField(string sentence, int position, string seperator)
		{
			return Util.GetField(sentence, position, seperator);
		}
	}
}

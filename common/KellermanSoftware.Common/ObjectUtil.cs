using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;

namespace KellermanSoftware.Common
{
	/// <summary>
	/// Enum helpers: an enum value is shown by its Description attribute, or by its name when it has none.
	/// </summary>
	public static partial class ObjectUtil
	{
		/// <summary>
		/// The display texts of all the values of an enum, in declaration order
		/// </summary>
		public static List<string> EnumToList<T>() where T : struct
		{
			return Enum.GetValues(typeof(T)).Cast<Enum>().Select(GetEnumDescription).ToList();
		}

		/// <summary>
		/// The Description attribute of an enum value, or its name
		/// </summary>
		public static string GetEnumDescription(Enum value)
		{
			FieldInfo field = value.GetType().GetField(value.ToString());
			var attribute = field == null ? null : field.GetCustomAttribute<DescriptionAttribute>(false);
			return attribute == null ? value.ToString() : attribute.Description;
		}

		/// <summary>
		/// The enum value whose description or name is the text; the first value when none is
		/// </summary>
		public static T StringToEnum<T>(string text) where T : struct
		{
			foreach (T value in Enum.GetValues(typeof(T)))
			{
				if (GetEnumDescription((Enum)(object)value) == text || value.ToString() == text)
					return value;
			}

			return default(T);
		}
	}
}

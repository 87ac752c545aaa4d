/*
 * Attaches a fixed default value to a property: the constructor stores the value unchanged and
 * DefaultValue returns it as is.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class DefaultValueAttribute : Attribute
	{
		private readonly object _value;

		public DefaultValueAttribute(object value)
		{
			_value = value;
		}

		public object DefaultValue
		{
			get
			{
				return _value;
			}
		}
	}
}

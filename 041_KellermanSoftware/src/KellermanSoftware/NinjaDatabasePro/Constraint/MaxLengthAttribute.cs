/*
 * Marks a property with a maximum length: the constructor keeps the given number without any range
 * check, and MaxLength returns it.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
	[AttributeUsage(AttributeTargets.Property)]
	public sealed partial class MaxLengthAttribute : Attribute
	{
		private readonly int _maxLength;

		public MaxLengthAttribute(int maxLength)
		{
			_maxLength = maxLength;
		}

		public int MaxLength
		{
			get
			{
				return _maxLength;
			}
		}
	}
}

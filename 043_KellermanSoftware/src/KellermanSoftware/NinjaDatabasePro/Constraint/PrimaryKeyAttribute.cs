using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
	/// <summary>
	/// Used to specify what property is the primary key
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class PrimaryKeyAttribute : Attribute {  }
}

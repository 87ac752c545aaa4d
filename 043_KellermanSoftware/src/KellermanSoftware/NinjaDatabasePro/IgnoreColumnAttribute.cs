using System;

namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Excludes a column or property from the table
	/// </summary>
	[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
	public sealed class IgnoreColumnAttribute : Attribute { }
}

using System;

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
	/// <summary>
	/// Provides an index caption for a property
	/// </summary>
	[AttributeUsage(AttributeTargets.Property)]
	public sealed class CaptionAttribute : Attribute
	{
		/// <summary>
		/// Stores the caption text as given, with no check for null or empty.
		/// </summary>
		public CaptionAttribute(string value) { this.Caption = value; }
		public string Caption { get; private set; }
	}
}

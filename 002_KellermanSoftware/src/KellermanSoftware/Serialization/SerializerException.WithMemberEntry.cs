namespace KellermanSoftware.Serialization
{
	using System;

	/// <summary>
	/// Raised when writing or rebuilding serialized data fails, for example when bitmap dimensions
	/// or data are invalid.
	/// </summary>
	public partial class SerializerException : Exception
	{
		// The two constructors: one copy, in SerializerException.cs (the same in both).

		/// <summary>
		/// A field together with its position
		/// </summary>
		internal sealed class MemberEntry
		{
			/// <summary>
			/// Position of the field within its owning entry set.
			/// </summary>
			internal int Index;
			internal System.Reflection.FieldInfo Field;

			internal MemberEntry()
			{
			}
		}
	}
}

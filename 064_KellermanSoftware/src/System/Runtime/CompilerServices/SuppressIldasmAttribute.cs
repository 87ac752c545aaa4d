using System;

namespace System.Runtime.CompilerServices
{
	/// <summary>
	/// Class SuppressIldasmAttribute.
	/// </summary>
	public class SuppressIldasmAttribute : Attribute
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SuppressIldasmAttribute" /> class.
		/// </summary>
		public SuppressIldasmAttribute()
		{
		}
	}
}

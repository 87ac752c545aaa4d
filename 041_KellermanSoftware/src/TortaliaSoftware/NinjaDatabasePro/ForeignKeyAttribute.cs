using System;
using Indexing;
	
namespace KellermanSoftware.NinjaDatabasePro
{
	/// <summary>
	/// Marks a property or field as linked to another table by the given relationship.
	/// </summary>
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public sealed class ForeignKeyAttribute : Attribute
	{
		public ForeignKeyAttribute(Relationship relationship)
		{
			Relationship = relationship;
		}

		public Relationship Relationship { get; private set; }

		internal sealed class KeyData
		{
			internal PageHeader details;
			internal long rawValue;
		}
	}
}

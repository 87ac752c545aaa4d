/*
 * Marks a property or field as a foreign key by recording the Relationship passed to its
 * constructor. The public Relationship getter returns it, and only the constructor sets it. The
 * class also nests two data holders: KeyData, which pairs a PageHeader with a raw long value, and
 * PropertyCache, whose three maps are keyed by Type.
 */
using System;
using Indexing;
	
namespace KellermanSoftware.NinjaDatabasePro
{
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

		/// <summary>
		/// The per-type attribute caches of the validation message builder: default values,
		/// NotNull properties and Required properties.
		/// </summary>
		internal sealed class PropertyCache
		{
			internal System.Collections.Generic.Dictionary<Type, System.Collections.Generic.Dictionary<System.Reflection.PropertyInfo, object>> ValueCache;
			internal System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>> PropertyList;
			internal System.Collections.Generic.Dictionary<Type, System.Collections.Generic.List<System.Reflection.PropertyInfo>> AttributeProperties;
		}
	}
}

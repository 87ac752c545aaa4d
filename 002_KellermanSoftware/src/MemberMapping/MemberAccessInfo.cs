/*
 * Two holder classes describe one reflected member of a type, each keeping a FieldInfo, a
 * PropertyInfo, an optional order and either a current value or a target type. Each constructor
 * sends its arguments through the matching setters, and only the value and target type have public
 * setters, so every other member stays fixed after construction. MemberSetting keeps its position
 * and field inside a MemberEntry object rather than in fields of its own.
 */
namespace MemberMapping
{
	using System;

	internal sealed class MemberAccessInfo
	{
		/// <summary>
		/// No argument is checked, so field and property may both be null or both be set; callers
		/// must decide which one describes the member.
		/// </summary>
		public MemberAccessInfo(object value, int index, System.Reflection.FieldInfo field, System.Reflection.PropertyInfo property, System.Nullable<int> order)
		{
			this.SetValue(value);
			this.SetIndex(index);
			this.SetField(field);
			this.SetProperty(property);
			this.SetOrder(order);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public object GetValue()
		{
			return this.value;
		}
		/// <summary>
		/// Value is the only member here with a public setter, so it can be replaced after
		/// construction while index, field, property and order cannot.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public void SetValue(object value)
		{
			this.value = value;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetIndex()
		{
			return this.index;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetIndex(int index)
		{
			this.index = index;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public System.Reflection.FieldInfo GetField()
		{
			return this.field;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetField(System.Reflection.FieldInfo field)
		{
			this.field = field;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public System.Reflection.PropertyInfo GetProperty()
		{
			return this.property;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetProperty(System.Reflection.PropertyInfo property)
		{
			this.property = property;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public System.Nullable<int> GetOrder()
		{
			return this.order;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetOrder(System.Nullable<int> order)
		{
			this.order = order;
		}

		private object value;
		private int index;
		private System.Reflection.FieldInfo field;
		private System.Reflection.PropertyInfo property;
		/// <summary>
		/// Null is allowed, and nothing in this class gives it a default or compares it with index.
		/// </summary>
		private System.Nullable<int> order;
	}
}

namespace MemberMapping
{
	using System;

	internal sealed class MemberSetting
	{
		/// <summary>
		/// Position and field go into the entry object, while target type, property and order go
		/// into this class's own fields.
		/// </summary>
		public MemberSetting(int position, System.Type targetType, System.Reflection.FieldInfo field, System.Reflection.PropertyInfo property, System.Nullable<int> order)
		{
			this.SetPosition(position);
			this.SetTargetType(targetType);
			this.SetField(field);
			this.SetProperty(property);
			this.SetOrder(order);
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public int GetPosition()
		{
			// Position is read back from the entry's Index, so it and GetField depend on the entry
			// created below.
			return this.entry.Index;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetPosition(int position)
		{
			this.entry.Index = position;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public global::System.Type GetTargetType()
		{
			return this.targetType;
		}
		/// <summary>
		/// Target type is the only member of this class with a public setter, so it can be changed
		/// after construction.
		/// </summary>
		[global::System.Runtime.CompilerServices.SpecialName]
		public void SetTargetType(global::System.Type targetType)
		{
			this.targetType = targetType;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public global::System.Reflection.FieldInfo GetField()
		{
			return this.entry.Field;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetField(global::System.Reflection.FieldInfo field)
		{
			this.entry.Field = field;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public global::System.Reflection.PropertyInfo GetProperty()
		{
			return this.property;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetProperty(global::System.Reflection.PropertyInfo property)
		{
			this.property = property;
		}

		[global::System.Runtime.CompilerServices.SpecialName]
		public global::System.Nullable<int> GetOrder()
		{
			return this.order;
		}
		[global::System.Runtime.CompilerServices.SpecialName]
		private void SetOrder(global::System.Nullable<int> order)
		{
			this.order = order;
		}

		private global::System.Type targetType;
		private global::System.Reflection.PropertyInfo property;
		private global::System.Nullable<int> order;
		/// <summary>
		/// The initializer runs before the constructor body, so the entry already exists when
		/// SetPosition and SetField write to it; each instance gets its own entry, and no method
		/// here hands it out.
		/// </summary>
		private global::KellermanSoftware.Serialization.SerializerException.MemberEntry entry = new global::KellermanSoftware.Serialization.SerializerException.MemberEntry();
	}
}

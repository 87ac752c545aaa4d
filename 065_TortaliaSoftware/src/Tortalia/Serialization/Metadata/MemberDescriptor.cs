using System.Reflection;
using System.Runtime.InteropServices;
using static KellermanSoftware.Serialization.Compression;

namespace Tortalia.Serialization.Metadata
{
	/// <summary>
	/// Describes one serialized member. Only Target can change after construction; the other values
	/// are set once by the constructor.
	/// </summary>
	internal sealed class MemberDescriptor
	{
		private object target;
		private FieldInfo field;
		private PropertyInfo property;
		private RangeState state = new RangeState();

		/// <summary>
		/// The field initializer creates state before this body runs, so Position and Limit can
		/// write into it.
		/// </summary>
		public MemberDescriptor(object target, int position, FieldInfo field, PropertyInfo property, int? limit) {
			this.Target(target);
			this.Position(position);
			this.Field(field);
			this.Property(property);
			this.Limit(limit);
		}

		public object Target() {return target;}
		public void Target(object value) {target = value;}
		/// <summary>
		/// Position is kept in RangeState.Count.
		/// </summary>
		public int Position() {
			return this.state.Count; }
		private void Position(int value)
		{
			this.state.Count = value; }
		public FieldInfo Field() {
			return this.field; }
		private void Field(FieldInfo x)
		{
			this.field = x; }
		public PropertyInfo Property() {
			return this.property; }
		private void Property(PropertyInfo x)
		{
			this.property = x; }
		public int? Limit() {
			return this.state.Limit; }
		private void Limit(int? value)
		{
			this.state.Limit = value; }

		internal sealed class MemberState
		{
			internal int position;
			internal int count;
			internal string text;

			internal MemberState() {
			}
		}

		[StructLayout(LayoutKind.Auto)]
		internal struct MemberStorage
		{
			internal ContainerKind payload;
		}
	}
}

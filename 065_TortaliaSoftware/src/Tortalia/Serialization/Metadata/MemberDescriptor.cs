/*
 * Bundles a target object with a position, a FieldInfo, a PropertyInfo and an optional index.
 * Position and Index live in a PositionState object, while the other values are held in fields of
 * this class. Only Target can change after construction, because the other setters are private and
 * called only from the constructor.
 */
using System.Reflection;
using System.Runtime.InteropServices;
using static KellermanSoftware.Serialization.Compression;

namespace Tortalia.Serialization.Metadata
{
	internal sealed class MemberDescriptor
	{
		private object target;
		private FieldInfo field;
		private PropertyInfo property;
		/// <summary>
		/// Created once here and never replaced, so Position and Index always read and write the
		/// same instance.
		/// </summary>
		private PositionState state = new PositionState();

		/// <summary>
		/// The field initializer creates state before this body runs, so Position and Index can
		/// write into it.
		/// </summary>
		public MemberDescriptor(object target, int position, FieldInfo field, PropertyInfo property, int? index) {
			this.Target(target);
			this.Position(position);
			this.Field(field);
			this.Property(property);
			this.Index(index);
		}

		/// <summary>
		/// Target has a public setter, so the object a descriptor points at can be swapped after
		/// construction.
		/// </summary>
		public object Target() {return target;}
		public void Target(object value) {target = value;}
		/// <summary>
		/// Position is kept in PositionState.Position.
		/// </summary>
		public int Position() {
			return this.state.Position; }
		private void Position(int value)
		{
			this.state.Position = value; }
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
		/// <summary>
		/// Null means no index was given; the constructor stores whatever it receives, null
		/// included.
		/// </summary>
		public int? Index() {
			return this.state.Index; }
		private void Index(int? value)
		{
			this.state.Index = value; }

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

/*
 * Holds the state of one bound column value as pairs of overloaded getter and setter methods.
 * Data, key, declaring type, target, offset and property sit in the binding's own fields. Value,
 * value type, relationship and field are read and written through one shared ColumnDetails object
 * instead.
 */
namespace Caching
{
    using System;
	
	internal sealed class ColumnBinding:StorageBase{

		/// <summary>
		/// This is created with the binding, so the four delegating accessors never meet a null
		/// details object. Each binding has its own instance.
		/// </summary>
		private ColumnMapping.ColumnDetails details = new ColumnMapping.ColumnDetails();
		private byte[] data;
		private long key;
		private Type declaringType;
		private object target;
		private long offset;
		private System.Reflection.PropertyInfo property;
		
		public byte[] Data() {
			return this.data;
		}
		
		public void Data(byte[] value) {
			this.data = value;
		}
		
		/// <summary>
		/// This reads DefaultValue from details, and Value(object) writes that same slot. The bound
		/// value and the details default are therefore a single piece of state.
		/// </summary>
		public object Value() {
			return this.details.DefaultValue;
		}
		
		public void Value(object value) {
			this.details.DefaultValue = value;
		}
		
		public Type ValueType() {
			return this.details.ClrType;
		}
		
		public void ValueType(Type value) {
			this.details.ClrType = value;
		}
		
		public long Key() {
			return this.key;
		}
		
		public void Key(long value) {
			this.key = value;
		}
		
		public TortaliaSoftware.NinjaDatabasePro.Relationship? Relationship() {
			return this.details.Relation;
		}
		
		public void Relationship(TortaliaSoftware.NinjaDatabasePro.Relationship? value) {
			this.details.Relation = value;
		}
		
		public Type DeclaringType() {
			return this.declaringType;
		}
		
		public void DeclaringType(Type value) {
			this.declaringType = value;
		}
		
		public object Target() {
			return this.target;
		}
		
		public void Target(object value) {
			this.target = value;
		}
		
		public long Offset() {
			return this.offset;
		}
		
		public void Offset(long value) {
			this.offset = value;
		}
		
		public System.Reflection.FieldInfo Field() {
			return this.details.BackingField;
		}
		
		public void Field(System.Reflection.FieldInfo value) {
			this.details.BackingField = value;
		}
		
		public System.Reflection.PropertyInfo Property() {
			return this.property;
		}
		
		public void Property(System.Reflection.PropertyInfo value) {
			this.property = value;
		}
	}
}

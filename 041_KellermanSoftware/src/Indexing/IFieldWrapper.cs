using System;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;

namespace Indexing
{
    /// <summary>
    /// One node of a loaded object graph: the object read (instance), its type and key, the
    /// object that owns the member it goes into (owner, of parentType with key parentOffset), the
    /// member (field or property) and the relationship. Also carries the stored bytes of a record
    /// for the object cache.
    /// </summary>
    internal sealed class IFieldWrapper : IColumnDescriptor
    {
        private object instance;
        private Type valueType;
        private long offset;
        private Relationship? relationship;
        private object owner;
        private Type parentType;
        private long parentOffset;
        private FieldInfo field;
        private PropertyInfo property;
        private byte[] payload;

        public object GetInstance() { return instance; }
        public void SetInstance(object value) { instance = value; }
        public Type GetValueType() { return valueType; }
        public void SetValueType(Type value) { valueType = value; }
        public long GetOffset() { return offset; }
        public void SetOffset(long value) { offset = value; }
        public byte[] GetPayload() { return payload; }
        public void SetPayload(byte[] value) { payload = value; }
        public object GetOwner() { return owner; }
        public Type GetParentType() { return parentType; }
        public long GetParentOffset() { return parentOffset; }
        public FieldInfo GetField() { return field; }
        public PropertyInfo GetProperty() { return property; }

        public Relationship? GetRelationship() { return relationship; }
        public void SetRelationship(Relationship value) { relationship = value; }
        public void SetOwner(object value) { owner = value; }
        public void SetParentType(Type value) { parentType = value; }
        public void SetParentOffset(long value) { parentOffset = value; }
        public void SetField(FieldInfo value) { field = value; }
        public void SetProperty(PropertyInfo value) { property = value; }
    }
}

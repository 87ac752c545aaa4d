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

        public void Ⴗ(object value) { instance = value; }
        public Type Ⴗ() { return parentType; }
        public void Ⴍ(Type value) { valueType = value; }
        public Type Ⴍ() { return valueType; }
        public void Ⴀ(long value) { offset = value; }
        public long Ⴀ() { return offset; }
        public Relationship? Ⴃ() { return relationship; }
        public void Ⴃ(long value) { parentOffset = value; }
        public void Ⴈ(Relationship value) { relationship = value; }
        public long Ⴈ() { return parentOffset; }
        public object Ⴅ() { return owner; }
        public void Ⴅ(Type value) { parentType = value; }
        public object Ⴓ() { return instance; }
        public void Ⴓ(object value) { owner = value; }
        public FieldInfo Ⴐ() { return field; }
        public void Ⴐ(FieldInfo value) { field = value; }
        public PropertyInfo Ⴜ() { return property; }
        public void Ⴜ(PropertyInfo value) { property = value; }
    }
}

/*
 * Holds per-column state as a mutable record: raw bytes, a data type, an optional relationship, a
 * tag, an offset and reflection handles for a target field and property. Value, version, member
 * type and field are not stored here. They are forwarded to a single holder object, so reading
 * them back returns whatever that holder keeps. The remaining values live in private fields and
 * are passed through without checks or copies, so callers keep ownership of the byte array they
 * set.
 */
using System;
using System.Reflection;

namespace Caching
{
    internal sealed class ColumnMetadata : IVersionedPayload
    {
        private byte[] data;
        private Type dataType;
        /// <summary>
        /// Null means no relationship is set; the property returns it unchanged.
        /// </summary>
        private TortaliaSoftware.NinjaDatabasePro.Relationship? relation;
        private object tag;
        private long offset;
        private PropertyInfo targetProperty;
        /// <summary>
        /// Created with the instance, so the forwarding accessors for value, version, member type
        /// and field never meet a null holder.
        /// </summary>
        private TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.MemberValueHolder memberValues = new TortaliaSoftware.NinjaDatabasePro.DisableAutoAttribute.MemberValueHolder();

        public byte[] GetData()
        {
            return data;
        }

        public void SetData(byte[] value)
        {
            data = value;
        }

        public object Value
        {
            get { return memberValues.Value; }
            set { memberValues.Value = value; }
        }

        public Type GetDataType()
        {
            return dataType;
        }

        public void SetDataType(Type value)
        {
            dataType = value;
        }

        public long GetVersion()
        {
            return memberValues.Version;
        }

        public void SetVersion(long value)
        {
            memberValues.Version = value;
        }

        public TortaliaSoftware.NinjaDatabasePro.Relationship? Relation
        {
            get { return relation; }
            set { relation = value; }
        }

        public Type MemberType
        {
            get { return memberValues.MemberType; }
            set { memberValues.MemberType = value; }
        }

        public object Tag
        {
            get { return tag; }
            set { tag = value; }
        }

        public long Offset
        {
            get { return offset; }
            set { offset = value; }
        }

        public FieldInfo TargetField
        {
            get { return memberValues.Field; }
            set { memberValues.Field = value; }
        }

        public PropertyInfo TargetProperty
        {
            get { return targetProperty; }
            set { targetProperty = value; }
        }
    }
}

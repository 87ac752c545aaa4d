/*
 * Holds one column's metadata. The value and data type sit in their own fields; every other
 * property lives in the single _state object, and each get/set pair reads or writes one of its
 * fields directly. The pairing matters to anyone touching _state directly: the version is stored
 * in offset, the offset in length, nullability in isReady and the default value in state.
 */
using System;
using TortaliaSoftware.NinjaDatabasePro;

namespace Caching
{
    internal sealed class ColumnMetadata2 : IVersionedPayload
    {
        private object _value;
        private Type _dataType;
        /// <summary>
        /// Backing store for all accessors except Value and DataType; the setters write straight
        /// into its fields with no checks or conversion.
        /// </summary>
        private TortaliaSoftware.NinjaDatabasePro.Constraint.NotNullAttribute.ConstraintState _state;

        public byte[] GetData()
        {
            // Returns the stored array reference itself, not a copy, so a caller that edits the
            // array changes what later calls see.
            return _state.buffer;
        }

        public void SetData(byte[] value)
        {
            _state.buffer = value;
        }

        public object Value()
        {
            return _value;
        }

        public void SetValue(object value)
        {
            _value = value;
        }

        public Type GetDataType()
        {
            return _dataType;
        }

        public void SetDataType(Type value)
        {
            _dataType = value;
        }

        public Relationship? RelationshipKind()
        {
            return _state.relation;
        }

        public void SetRelationshipKind(Relationship? value)
        {
            _state.relation = value;
        }

        public Type ReferencedType()
        {
            return _state.targetType;
        }

        public void SetReferencedType(Type value)
        {
            _state.targetType = value;
        }

        public object DefaultValue()
        {
            return _state.state;
        }

        public void SetDefaultValue(object value)
        {
            _state.state = value;
        }

        public long GetVersion()
        {
            return _state.offset;
        }

        public void SetVersion(long value)
        {
            _state.offset = value;
        }

        public long Offset()
        {
            return _state.length;
        }

        public void SetOffset(long value)
        {
            _state.length = value;
        }

        public bool IsNullable()
        {
            return _state.isReady;
        }

        public void SetIsNullable(bool value)
        {
            _state.isReady = value;
        }
    }
}

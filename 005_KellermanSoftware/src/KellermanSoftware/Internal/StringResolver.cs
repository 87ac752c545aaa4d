/*
 * Records one serialized entry by its table entry number, which is kept in _length and returned by
 * GetLength, along with its type and the field, property and optional index it came from. The type
 * can be changed later through SetTargetType; everything else is set only by the constructor. The
 * member data live in a Serializer.MemberTarget, and the accessors read and write its Field,
 * Property and Index directly. Two nested classes serve deserialization: ValueHolder wraps one
 * object and backs TypedValue, and DeserializationState groups the pending queue, the list of
 * finished objects and the list of MemberDescriptor entries into one reference.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Internal
{
    /// <summary>
    /// Represents an object that has already been serialized
    /// </summary>
    internal sealed partial class StringResolver
    {
        /// <summary>
        /// Table entry id
        /// </summary>
        private int _length;

        /// <summary>
        /// The type that was serialized
        /// </summary>
        private Type _targetType;

        /// <summary>
        /// Field and property that were serialized
        /// </summary>
        private Serializer.MemberTarget _member;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="tableEntry">Table entry id</param>
        /// <param name="serializedType">Type that was serialized</param>
        /// <param name="field">Field data is associated with</param>
        /// <param name="property">Property data is associated with</param>
        /// <param name="privateSize">Private size of the field or property data is associated with.</param>
        public StringResolver(int tableEntry, Type serializedType, FieldInfo field, PropertyInfo property, int? privateSize)
        {
            // Each setter writes a separate member, so the order does not matter; the field,
            // property and index may each be null.
            SetLength(tableEntry);
            SetTargetType(serializedType);
            SetFieldInfo(field);
            SetPropertyInfo(property);
            SetOptionalIndex(privateSize);
        }

        /// <summary>
        /// Table entry id
        /// </summary>
        public int GetLength()
        {
            return _length;
        }

        private void SetLength(int value)
        {
            _length = value;
        }

        /// <summary>
        /// Type that was serialized
        /// </summary>
        public Type GetTargetType()
        {
            return _targetType;
        }

        /// <summary>
        /// This setter is public, unlike the others, so the recorded type can be replaced after
        /// construction without touching the entry number or the member data.
        /// </summary>
        public void SetTargetType(Type value)
        {
            _targetType = value;
        }

        /// <summary>
        /// Field the data is associated with
        /// </summary>
        public FieldInfo GetFieldInfo()
        {
            return _member.Field;
        }

        private void SetFieldInfo(FieldInfo value)
        {
            // GetFieldInfo, GetPropertyInfo and GetOptionalIndex read back exactly these members
            // of _member, so whatever the constructor received is returned unchanged.
            _member.Field = value;
        }

        /// <summary>
        /// Property the data is associated with
        /// </summary>
        public PropertyInfo GetPropertyInfo()
        {
            return _member.Property;
        }

        private void SetPropertyInfo(PropertyInfo value)
        {
            _member.Property = value;
        }

        /// <summary>
        /// Private size of the property or field data is associated with
        /// </summary>
        public int? GetOptionalIndex()
        {
            return _member.Index;
        }

        private void SetOptionalIndex(int? value)
        {
            _member.Index = value;
        }

        /// <summary>
        /// Holds an object
        /// </summary>
        internal sealed class ValueHolder
        {
            /// <summary>
            /// The object
            /// </summary>
            internal object Value;
        }

        /// <summary>
        /// Holds the state of a deserialization
        /// </summary>
        internal sealed class DeserializationState
        {
            /// <summary>
            /// Objects to assign to
            /// </summary>
            internal Queue<TypedValue> pending;

            /// <summary>
            /// Objects already deserialized
            /// </summary>
            internal List<object> objects;

            /// <summary>
            /// Subproperties of objects to assign
            /// </summary>
            internal List<MemberDescriptor> descriptors;
        }
    }
}

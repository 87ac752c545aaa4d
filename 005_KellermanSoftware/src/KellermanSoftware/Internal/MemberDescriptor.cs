/*
 * Carries one deserialized value together with where it goes: its table entry number, the
 * FieldInfo or PropertyInfo it belongs to, and an optional index. Everything is set once through
 * the constructor. Afterwards only the value itself can be replaced, through the public SetTarget,
 * because the other setters are private. The field is kept in a SerializerException.FieldHolder
 * that is created with the instance, and the getters read it back from there.
 */
using System;
using System.Reflection;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.Internal
{
    /// <summary>
    /// Represents a subproperty for serialization
    /// </summary>
    internal sealed class MemberDescriptor
    {
        /// <summary>
        /// The object value
        /// </summary>
        private object _target;

        /// <summary>
        /// Table Entry number of the object
        /// </summary>
        private Int32 _order;

        /// <summary>
        /// The Property the object belongs to
        /// </summary>
        private PropertyInfo _property;

        /// <summary>
        /// The Size of the property
        /// </summary>
        private int? _optionalIndex;

        /// <summary>
        /// The Field the object belongs to
        /// </summary>
        private SerializerException.FieldHolder _fieldHolder = new SerializerException.FieldHolder();

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="subpropertyValue">The object value</param>
        /// <param name="tableEntry">Table Entry number of the object</param>
        /// <param name="field">The Field the object belongs to</param>
        /// <param name="property">The Property the object belongs to</param>
        /// <param name="privateSize">The Size of the property</param>
        public MemberDescriptor(object subpropertyValue, Int32 tableEntry, FieldInfo field, PropertyInfo property, int? privateSize)
        {
            // Each setter writes a separate member, so the order of these calls does not matter; a
            // null field, property or index is stored as given.
            SetTarget(subpropertyValue);
            SetOrder(tableEntry);
            SetFieldInfo(field);
            SetPropertyInfo(property);
            SetOptionalIndex(privateSize);
        }

        /// <summary>
        /// The value assigned to the object
        /// </summary>
        public object GetTarget()
        {
            return _target;
        }

        /// <summary>
        /// This is the only mutator callers can reach after construction, so the target can be
        /// swapped while the order, member and index stay as built.
        /// </summary>
        public void SetTarget(object value)
        {
            _target = value;
        }

        /// <summary>
        /// Table entry number offset
        /// </summary>
        public int GetOrder()
        {
            return _order;
        }

        private void SetOrder(int value)
        {
            _order = value;
        }

        /// <summary>
        /// The field the object belongs to
        /// </summary>
        public FieldInfo GetFieldInfo()
        {
            // _fieldHolder is created at declaration and never replaced, so this read cannot hit a
            // null holder; it returns null when the constructor was given a null field.
            return _fieldHolder.Field;
        }

        private void SetFieldInfo(FieldInfo value)
        {
            _fieldHolder.Field = value;
        }

        /// <summary>
        /// The property the object belongs to
        /// </summary>
        public PropertyInfo GetPropertyInfo()
        {
            return _property;
        }

        private void SetPropertyInfo(PropertyInfo value)
        {
            _property = value;
        }

        /// <summary>
        /// Private size of the property
        /// </summary>
        public int? GetOptionalIndex()
        {
            return _optionalIndex;
        }

        private void SetOptionalIndex(int? value)
        {
            _optionalIndex = value;
        }
    }
}

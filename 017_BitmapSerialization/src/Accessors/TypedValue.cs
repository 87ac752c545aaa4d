/*
 * Pairs a value with the type it should be treated as, fixing that type once in the constructor.
 * The constructor stores the value in a one-field struct and then chooses the target type. It uses
 * the value's runtime type when the requested type is Object or an interface, and otherwise the
 * requested type. When the value is null, it always keeps the requested type.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Accessors
{
    /// <summary>
    /// This class holds a value together with the type it is treated as.
    /// </summary>
    internal sealed class TypedValue
    {
        #region Private Variables

        private Type targetType;
        private ValueHolder holder;

        #endregion

        #region Constructors
        /// <summary>
        /// Constructor where the type is forced to a type and not calculated
        /// </summary>
        /// <param name="value"></param>
        /// <param name="type"></param>
        public TypedValue(object value, Type type)
        {
            SetValue(value);

            // A non-null value passed with Object takes its runtime type; for example, a boxed 5
            // gives Int32.
            if (type == typeof(Object) && value != null)
            {
                SetTargetType(value.GetType());
                return;
            }

            // Null has no runtime type, so the requested type is kept even if it is Object or an
            // interface.
            if (value == null)
            {
                SetTargetType(type);
                return;
            }

            // An interface is replaced by the concrete type; for example, IList with a List<int>
            // gives List<int>.
            SetTargetType(type.IsInterface ? value.GetType() : type);
        }
        #endregion

        #region Public Methods

        /// <summary>
        /// Value of the object
        /// </summary>
        public object GetValue()
        {
            return holder.Value;
        }

        /// <summary>
        /// Type of the object
        /// </summary>
        public Type GetTargetType()
        {
            return targetType;
        }

        #endregion

        #region Private Methods

        private void SetValue(object value)
        {
            // Assigning through the field updates the struct held in this object, not a copy.
            holder.Value = value;
        }

        private void SetTargetType(Type type)
        {
            targetType = type;
        }

        #endregion

        #region Nested Types

        internal sealed class PendingState
        {
            internal Queue<TypedValue> PendingValues;
            internal Queue<PendingItem> PendingItems;
            internal List<ByteTable> Tables;

            internal PendingState()
            {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ValueHolder
        {
            internal object Value;
        }

        #endregion
    }
}

/*
 * Pairs a target object with a reflected field or property, an ordinal and an optional slot index.
 * The constructor fills every value through setters. Only the target setter is public, so the
 * ordinal, field, property and slot index are fixed once the object is built. The ordinal, field
 * and property live in a shared MemberBinding, while the target and slot index are kept directly
 * on this object. No check stops both field and property from being set, or both from being null.
 */
using System;
using System.Runtime.CompilerServices;

namespace MemberAccess
{
    internal sealed class BoundMember
    {
        /// <summary>
        /// This is the only value that outside code can replace after construction, through
        /// SetTarget.
        /// </summary>
        private object target;

        /// <summary>
        /// Null means no slot index was given; non-null values get no range check.
        /// </summary>
        private Nullable<int> slotIndex;

        /// <summary>
        /// Created when the object is initialised, before the constructor body runs, so the setters
        /// it calls always reach an existing binding.
        /// </summary>
        private MemberBinding binding = new MemberBinding();

        [SpecialName]
        public object GetTarget()
        {
            object result = target;
            return result;
        }

        [SpecialName]
        public void SetTarget(object target)
        {
            BoundMember boundMember = this;
            object value = target;
            boundMember.target = value;
        }

        [SpecialName]
        public int GetOrdinal()
        {
            int result = binding.Ordinal;
            return result;
        }

        [SpecialName]
        private void SetOrdinal(int ordinal)
        {
            BoundMember boundMember = this;
            int value = ordinal;
            boundMember.binding.Ordinal = value;
        }

        [SpecialName]
        public global::System.Reflection.FieldInfo GetField()
        {
            global::System.Reflection.FieldInfo result = binding.Field;
            return result;
        }

        [SpecialName]
        private void SetField(global::System.Reflection.FieldInfo field)
        {
            BoundMember boundMember = this;
            global::System.Reflection.FieldInfo value = field;
            boundMember.binding.Field = value;
        }

        [SpecialName]
        public global::System.Reflection.PropertyInfo GetProperty()
        {
            global::System.Reflection.PropertyInfo result = binding.Property;
            return result;
        }

        [SpecialName]
        private void SetProperty(global::System.Reflection.PropertyInfo property)
        {
            BoundMember boundMember = this;
            global::System.Reflection.PropertyInfo value = property;
            boundMember.binding.Property = value;
        }

        [SpecialName]
        public Nullable<int> GetSlotIndex()
        {
            Nullable<int> result = slotIndex;
            return result;
        }

        [SpecialName]
        private void SetSlotIndex(Nullable<int> slotIndex)
        {
            BoundMember boundMember = this;
            Nullable<int> value = slotIndex;
            boundMember.slotIndex = value;
        }

        /// <summary>
        /// Each setter writes to a separate slot, so the call order does not change the result. For
        /// example, new BoundMember(obj, 2, fieldInfo, null, null) gives GetOrdinal() 2,
        /// GetProperty() null and GetSlotIndex() null.
        /// </summary>
        public BoundMember(object target, int ordinal, global::System.Reflection.FieldInfo field, global::System.Reflection.PropertyInfo property, Nullable<int> slotIndex)
        {
            BoundMember boundMember = this;
            object value = target;
            int value2 = ordinal;
            global::System.Reflection.FieldInfo value3 = field;
            global::System.Reflection.PropertyInfo value4 = property;
            Nullable<int> value5 = slotIndex;
            SetTarget(value);
            SetOrdinal(value2);
            SetField(value3);
            SetProperty(value4);
            SetSlotIndex(value5);
        }
    }
}

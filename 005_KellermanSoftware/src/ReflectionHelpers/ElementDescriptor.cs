/*
 * Holds an index, a member type, an optional field, an optional property and an optional array
 * index, all passed to the constructor and read back through getters. The field lives in a
 * TypedValue.FieldHolder box rather than a plain field.
 */
using System;
using System.Reflection;

namespace ReflectionHelpers
{
    sealed internal class ElementDescriptor
    {
        int index;
        Type m;

        internal static byte[] buffer;

        public ElementDescriptor(int index, Type memberType, FieldInfo field, PropertyInfo property, int? arrayIndex)
        {
            SetIndex(index);
            SetMemberType(memberType);
            SetField(field);
            this.SetProperty(property);
            SetArrayIndex(arrayIndex);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetIndex()
        {
            return index;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetIndex(int value)
        {
            index = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Type GetMemberType()
        {
            return m;
        }

        /// <summary>
        /// Unlike the other setters this one is public, so the member type can be replaced after
        /// construction.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetMemberType(Type value)
        {
            m = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public System.Reflection.FieldInfo GetField()
        {
            return r.Field;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetField(System.Reflection.FieldInfo value)
        {
            var be = value;
            this.r.Field = be;
        }

        /// <summary>
        /// The initializer runs before the constructor body even though it is declared below, so
        /// the box already exists when SetField writes into it.
        /// </summary>
        TypedValue.FieldHolder r = new TypedValue.FieldHolder();

        [System.Runtime.CompilerServices.SpecialName]
        public System.Reflection.PropertyInfo GetProperty()
        {
            return n;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetProperty(PropertyInfo value)
        {
            n = value;
        }

        PropertyInfo n;

        [System.Runtime.CompilerServices.SpecialName]
        public System.Nullable<int> GetArrayIndex()
        {
            return o;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetArrayIndex(System.Nullable<int> value)
        {
            o = value;
        }

        int? o;
    }
}

/*
 * Pairs a value with the type that should describe it, chosen once in the constructor from the
 * value and the declared type.
 */
using System;
using System.Reflection;

namespace ReflectionHelpers
{
    sealed internal class TypedValue
    {
        Type targetType;
        StringTable.ObjectBox t;

        public TypedValue(object value, Type declaredType)
        {
            this.SetValue(value);
            // A non-null value declared as object takes its runtime type: a string declared as
            // object yields string.
            if (declaredType == typeof(object) && value != null)
            {
                this.SetTargetType(value.GetType());
                return;
            }

            // A null value has no runtime type, so the declared type is kept as given.
            if (value == null)
            {
                this.SetTargetType(declaredType);
                return;
            }

            // An interface declaration yields the runtime type, for example List<int> declared as
            // IList. A class declaration is kept, so a subclass instance declared as its base
            // stays the base type. declaredType must not be null here.
            this.SetTargetType(declaredType.GetTypeInfo().IsInterface ? value.GetType() : declaredType);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Type GetTargetType()
        {
            return targetType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetTargetType(System.Type value)
        {
            targetType = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public object GetValue()
        {
            return t.Value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetValue(object value)
        {
            object be = value;
            this.t.Value = be;
        }

        internal sealed class FieldHolder
        {
            internal FieldInfo Field;

            internal FieldHolder()
            {
            }
        }
    }
}

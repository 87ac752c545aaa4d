/*
 * Pairs a value with the type it is recorded as, keeping both in a nested holder; the constructor
 * fixes the type once and the public getters only read it back.
 */
using System;
using System.IO.IsolatedStorage;
using KellermanSoftware.Serialization;

namespace BitmapSerialization
{
    internal sealed class TypedValue
    {
        IgnoreColumnAttribute.TypedValueData data = new IgnoreColumnAttribute.TypedValueData();
        public TypedValue(Object value, Type type)
        {
            this.SetValue(value);
            // Type choice traced: (5, typeof(Object)) records Int32; (null, typeof(String))
            // records String; a list passed with an interface type records the list's runtime
            // type.
            if (type == typeof(Object) && value != null)
                this.SetValueType(value.GetType());
            else if (value == null)
                this.SetValueType(type);
            else
                this.SetValueType(type.IsInterface ? value.GetType() : type);
        }

        public Object GetValue()
        {
            return data.Value;
        }

        private void SetValue(Object value)
        {
            data.Value = value;
        }

        public Type GetValueType()
        {
            return data.ValueType;
        }

        private void SetValueType(Type type)
        {
            data.ValueType = type;
        }
    }
}

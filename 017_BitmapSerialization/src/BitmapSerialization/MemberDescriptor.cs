/*
 * Describes one member value: the value itself, an integer offset, the FieldInfo or PropertyInfo
 * it belongs to, and an optional order. Value, property and order are kept together in the binding
 * object, while offset and field are plain fields. Only the value has a public setter, so it is
 * the one part that can change after construction; the other four stay as the constructor set
 * them. The nested Payload class is a simple holder pairing a value with a CLR Type.
 */
using System;
using System.Reflection;

namespace BitmapSerialization
{
    internal sealed class MemberDescriptor
    {
        internal sealed class Payload
        {
            internal object Value;
            internal Type ClrType;
        }

        private int offset;
        private FieldInfo field;
        /// <summary>
        /// The binding is initialised at its declaration, before the constructor body runs the
        /// setters that write into it.
        /// </summary>
        private TortaliaSoftware.Serialization.SerializerException.MemberBinding binding = new TortaliaSoftware.Serialization.SerializerException.MemberBinding();
        
        public MemberDescriptor(object value, int offset, FieldInfo field, PropertyInfo property, int? order)
        {
            SetValue(value);
            this.SetOffset(offset);
            this.SetField(field);
            this.SetProperty(property);
            this.SetOrder(order);
        }

        public object GetValue()
        {
            return binding.Value;
        }
        
        public void SetValue(object value)
        {
            MemberDescriptor self = this;
            object newValue = value;
            self.binding.Value = newValue;
        }

        public int GetOffset()
        {
            return offset;
        }
        
        private void SetOffset(int value)
        {
            offset = value;
        }

        /// <summary>
        /// Field
        /// </summary>
        public FieldInfo GetField()
        {
            return field;
        }
        
        private void SetField(FieldInfo value)
        {
            field = value;
        }

        /// <summary>
        /// Property
        /// </summary>
        public PropertyInfo GetProperty()
        {
            return binding.Property;
        }
        
        private void SetProperty(PropertyInfo value)
        {
            MemberDescriptor self = this;
            object newValue = value;
            // The as-cast returns the same PropertyInfo, or null when none was passed.
            self.binding.Property = (newValue as PropertyInfo);
        }

        public int? GetOrder()
        {
            // Null means no order was given to the constructor.
            return binding.Index;
        }
        
        private void SetOrder(int? value)
        {
            MemberDescriptor self = this;
            int? newValue = value;
            self.binding.Index = newValue;
        }
    }
}

/*
 * Holds reflection metadata for one serialized member: an order number, a target type, the
 * FieldInfo or PropertyInfo used to reach it, and an optional integer default. The constructor
 * sets all five. The target type is the only one with a public setter, so it is the only one
 * callers can change afterwards. Field and default share the details object, while order, type and
 * property sit in plain fields. It also nests KindHolder, a mutable wrapper around a
 * CollectionKind that CollectionBuilder uses to store the kind it builds.
 */
using System;
using System.Reflection;
using TortaliaSoftware.Serialization;

namespace BitmapSerialization
{
    internal sealed class FieldDescriptor
    {
        internal sealed class KindHolder
        {
            internal CollectionKind Kind;
        }

        private int order;
        private Type targetType;
        private PropertyInfo property;
        private BytesCorruptedException.Ⴀ details;
        
        public FieldDescriptor(int order, Type targetType, FieldInfo field, PropertyInfo property, int? defaultValue)
        {
            this.SetOrder(order);
            this.SetTargetType(targetType);
            this.SetField(field);
            this.SetProperty(property);
            this.SetDefault(defaultValue);
        }

        public int GetOrder()
        {
            return order;
        }
        
        private void SetOrder(int value)
        {
            this.order = value;
        }

        /// <summary>
        /// Type
        /// </summary>
        public Type GetTargetType()
        {
            return targetType;
        }
        
        public void SetTargetType(Type value)
        {
            targetType = value;
        }

        /// <summary>
        /// Field
        /// </summary>
        public FieldInfo GetField()
        {
            return details.Ⴄ;
        }
        
        private void SetField(FieldInfo value)
        {
            FieldDescriptor self = this;
            object newValue = value;
            // The round trip through object and the as-cast leaves the FieldInfo unchanged, null
            // included.
            self.details.Ⴄ = (newValue as FieldInfo);
        }

        /// <summary>
        /// Property
        /// </summary>
        public PropertyInfo GetProperty()
        {
            return property;
        }
        
        private void SetProperty(PropertyInfo value)
        {
            property = value;
        }

        public int? GetDefault()
        {
            // Null means the constructor was given no default.
            return details.Ⴐ;
        }
        
        private void SetDefault(int? value)
        {
            FieldDescriptor self = this;
            int? newValue = value;
            self.details.Ⴐ = newValue;
        }
    }
}

using System;
using System.Reflection;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// A value waiting in the deserialize queue: the memory location (Pointer) of the object that needs it,
    /// the type it is declared as, and the field, property or collection index it goes to
    /// </summary>
    internal sealed class DeserializeItem
    {
        private readonly int pointer;
        private Type targetType;
        private readonly FieldInfo field;
        private readonly PropertyInfo property;
        private readonly int? index;

        public DeserializeItem(int pointer, Type targetType, FieldInfo field, PropertyInfo property, int? index)
        {
            this.pointer = pointer;
            this.targetType = targetType;
            this.field = field;
            this.property = property;
            this.index = index;
        }

        public int Pointer() { return pointer; }

        public Type TargetType() { return targetType; }

        public void SetTargetType(Type value) { targetType = value; }

        public FieldInfo Field() { return field; }

        public PropertyInfo Property() { return property; }

        public int? Index() { return index; }
    }
}

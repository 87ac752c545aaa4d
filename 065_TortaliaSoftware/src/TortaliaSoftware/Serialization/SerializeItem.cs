using System;

namespace TortaliaSoftware.Serialization
{
    /// <summary>
    /// A value waiting in the serialize queue, with the type it is declared as
    /// </summary>
    internal sealed class SerializeItem
    {
        private readonly object value;
        private readonly Type itemType;

        public SerializeItem(object value, Type itemType)
        {
            this.value = value;
            this.itemType = itemType;
        }

        public object Value() { return value; }

        public Type ItemType() { return itemType; }
    }
}

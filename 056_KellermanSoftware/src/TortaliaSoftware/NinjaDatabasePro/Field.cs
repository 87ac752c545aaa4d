/*
 * Pairs a name with a Type. The type is kept in the ItemType of a CacheEntry.TypeHolder object, so
 * FieldType reads and writes through that holder rather than through a field of its own.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
    using System;
    using Caching.Internal;

    public class Field
    {
        private string name;
        private CacheEntry.TypeHolder typeHolder;

        public Type FieldType
        {
            get
            {
                return this.typeHolder.ItemType;
            }
            set
            {
                this.typeHolder.ItemType = value;
            }
        }

        public string Name
        {
            get
            {
                return this.name;
            }
            set
            {
                this.name = value;
            }
        }
    }
}

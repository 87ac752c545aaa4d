/*
 * A plain property bag implementing IBaseItem, with no logic of its own. Every member is a
 * settable auto-property, and Relationship is null when none applies.
 */
using System;
using System.Reflection;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    internal sealed class LoadItem : IBaseItem
    {
        public byte[] Bytes { get; set; }
        public object Value { get; set; }
        public Type Type { get; set; }
        public long PrimaryKey { get; set; }
        public Relationship? Relationship { get; set; }
        public Type RelationshipType { get; set; }
        public object RelationshipValue { get; set; }
        public long RelationshipPrimaryKey { get; set; }
        public FieldInfo Field { get; set; }
        public PropertyInfo Property { get; set; }
    }
}

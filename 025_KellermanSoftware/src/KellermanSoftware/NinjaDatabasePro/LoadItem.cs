/*
 * A mutable record for one object being loaded: its raw Bytes, the resulting Value, its Type and
 * PrimaryKey, optional relationship details, and the FieldInfo or PropertyInfo it belongs to.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;
    using System.Reflection;

    using KellermanSoftware.NinjaDatabasePro;

    internal sealed class LoadItem : IBaseItem
    {
        public byte[] Bytes
        {
            get; set;
        }

        public object Value
        {
            get; set;
        }

        public Type Type
        {
            get; set;
        }

        public long PrimaryKey
        {
            get; set;
        }

        /// <summary>
        /// Nullable, so null marks an item that has no parent or child link.
        /// </summary>
        public Relationship? Relationship
        {
            get; set;
        }

        public Type RelationshipType
        {
            get; set;
        }

        public object RelationshipValue
        {
            get; set;
        }

        public long RelationshipPrimaryKey
        {
            get; set;
        }

        public FieldInfo Field
        {
            get; set;
        }

        public PropertyInfo Property
        {
            get; set;
        }
    }
}

/*
 * A mutable record for one object to be saved: the object, its Bytes and Type, PrimaryKey, a file
 * Offset, the IsNew flag, and optional relationship details.
 */
namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    internal sealed class SaveItem : IBaseItem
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

        public long PrimaryKey
        {
            get; set;
        }

        public long Offset
        {
            get; set;
        }

        public bool IsNew
        {
            get; set;
        }
    }
}

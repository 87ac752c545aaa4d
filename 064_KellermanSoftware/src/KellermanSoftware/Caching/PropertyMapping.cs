using System;
using System.Reflection;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Mapping details of a stored property
    /// </summary>
    internal sealed class PropertyMapping : ICacheItem
    {
        /// <summary>
        /// Every mapping gets its own RelationInfo, so the properties below never share state
        /// between mappings.
        /// </summary>
        private RecordHeader.RelationInfo relationInfo = new RecordHeader.RelationInfo();

        /// <summary>
        /// Underlying value
        /// </summary>
        public byte[] Data { get; set; }

        /// <summary>
        /// Data relationship
        /// </summary>
        public NinjaWinRTDatabase.Relationship? Relationship
        {
            // Relationship, DefaultValue, DataType, DeclaringType and Offset are all stored in
            // relationInfo and have no fields of their own.
            get { return relationInfo.Relation; }
            set { relationInfo.Relation = value; }
        }

        /// <summary>
        /// Stored value
        /// </summary>
        public object Value { get; set; }

        /// <summary>
        /// Expiry of the item
        /// </summary>
        public long Expiry { get; set; }

        /// <summary>
        /// Default value
        /// </summary>
        public object DefaultValue
        {
            get { return relationInfo.DefaultValue; }
            set { relationInfo.DefaultValue = value; }
        }

        /// <summary>
        /// Field of the class being set
        /// </summary>
        public FieldInfo Field { get; set; }

        /// <summary>
        /// Property of the class being set
        /// </summary>
        public PropertyInfo Property { get; set; }

        /// <summary>
        /// Type of the data
        /// </summary>
        public Type DataType
        {
            // DataType reads and writes relationInfo.ModelType, so a value set through either name
            // is seen through the other.
            get { return relationInfo.ModelType; }
            set { relationInfo.ModelType = value; }
        }

        /// <summary>
        /// Declaring type
        /// </summary>
        public Type DeclaringType
        {
            get { return relationInfo.ElementType; }
            set { relationInfo.ElementType = value; }
        }

        /// <summary>
        /// Offset of the data
        /// </summary>
        public long Offset
        {
            // Offset is kept in relationInfo.Length, so writing Offset also changes that Length.
            get { return relationInfo.Length; }
            set { relationInfo.Length = value; }
        }
    }
}

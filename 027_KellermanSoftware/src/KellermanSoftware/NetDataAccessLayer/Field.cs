using System;
using System.Data;
using System.Reflection;
using System.Xml.Serialization;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// A column of a mapped table. A field whose ForeignKeyTable is set stands for a parent object
    /// property; its ColumnName is the foreign key column.
    /// </summary>
    [Serializable]
    public class Field
    {
        public string ColumnName { get; set; }

        public string Caption { get; set; }

        public DbType? DatabaseType { get; set; }

        /// <summary>The type name the database reports for the column.</summary>
        public string ProviderDataType { get; set; }

        public int? Length { get; set; }

        [XmlIgnore]
        public Type FieldType { get; set; }

        public string FieldTypeName
        {
            get { return FieldType == null ? null : FieldType.AssemblyQualifiedName; }
            set { FieldType = value == null ? null : Type.GetType(value); }
        }

        public bool AllowDbNull { get; set; }

        public bool IsPrimaryKey { get; set; }

        public PrimaryKeyType KeyType { get; set; }

        public bool IsCompositeKey { get; set; }

        public bool IsLongText { get; set; }

        public bool Unique { get; set; }

        public object DefaultValue { get; set; }

        /// <summary>The next value expression of the key's sequence (Sequence keys).</summary>
        public string Sequence { get; set; }

        [XmlIgnore]
        public Table ForeignKeyTable { get; set; }

        public ForeignKeyAction? ForeignKeyUpdateAction { get; set; }

        public ForeignKeyAction? ForeignKeyDeleteAction { get; set; }

        /// <summary>The table the field belongs to.</summary>
        [XmlIgnore]
        public Table Table { get; set; }

        [XmlIgnore]
        public PropertyInfo PropertyInfo { get; set; }

        /// <summary>Set when the property lives on a [Composition] member of the class.</summary>
        [XmlIgnore]
        public PropertyInfo CompositionProperty { get; set; }

        /// <summary>Picked for import by the code generator.</summary>
        public bool Selected { get; set; }

        /// <summary>The name of the DbType, as the code generator's column grid shows it.</summary>
        [XmlIgnore]
        public string DatabaseTypeString
        {
            get { return DatabaseType == null ? string.Empty : DatabaseType.ToString(); }
        }

        /// <summary>True when an index of the field's table holds the column.</summary>
        [XmlIgnore]
        public bool IsIndexed
        {
            get { return Table != null && Table.Indexes.Exists(i => i.IndexColumns.Exists(c => c.ColumnName == ColumnName)); }
        }

        public override string ToString()
        {
            return ColumnName;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// The map of a database table: its name, its fields and keys, and the class it is mapped to.
    /// </summary>
    [Serializable]
    public class Table
    {
        public Table()
        {
            Fields = new List<Field>();
            Indexes = new List<Index>();
        }

        public string TableName { get; set; }

        public string Schema { get; set; }

        private string _singular;

        /// <summary>The singular name of the table, used for class names; by default made from the table name.</summary>
        public string Singular
        {
            get { return _singular ?? Pluralization.MakeSingular(TableName); }
            set { _singular = value; }
        }

        public string ClassName { get; set; }

        public List<Field> Fields { get; set; }

        public List<Index> Indexes { get; set; }

        /// <summary>Picked for import by the code generator.</summary>
        public bool Selected { get; set; }

        /// <summary>Set by the code generator when the map was read from a database schema.</summary>
        public bool MappingFromDatabase { get; set; }

        [XmlIgnore]
        public Type ClassType { get; set; }

        /// <summary>Assembly qualified name of ClassType, kept for saving the map.</summary>
        public string ClassTypeName
        {
            get { return ClassType == null ? null : ClassType.AssemblyQualifiedName; }
            set { ClassType = value == null ? null : Type.GetType(value); }
        }

        /// <summary>A bool IsNew property of the class, set false once a record is loaded or saved.</summary>
        [XmlIgnore]
        public PropertyInfo IsNew { get; set; }

        /// <summary>A bool IsDirty property of the class, set false once a record is loaded or saved.</summary>
        [XmlIgnore]
        public PropertyInfo IsDirty { get; set; }

        [XmlIgnore]
        public Field PrimaryKey
        {
            get { return Fields.FirstOrDefault(o => o.IsPrimaryKey); }
        }

        [XmlIgnore]
        public List<Field> CompositeKeys
        {
            get { return Fields.Where(o => o.IsCompositeKey).ToList(); }
        }

        [XmlIgnore]
        public bool HasCompositeKeys
        {
            get { return Fields.Any(o => o.IsCompositeKey); }
        }

        /// <summary>The table name with its schema, each wrapped by the provider.</summary>
        public string GetFullTableName(IDatabaseProvider provider)
        {
            if (string.IsNullOrEmpty(Schema))
                return provider.Wrap(TableName);
            return provider.Wrap(Schema) + "." + provider.Wrap(TableName);
        }

        public override string ToString()
        {
            return TableName;
        }
    }
}

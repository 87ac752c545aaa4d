using System;

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// A foreign key of the database: the child column and the parent column it refers to.
    /// </summary>
    [Serializable]
    public class ForeignKeyConstraint
    {
        public string ConstraintName { get; set; }
        public string TableName { get; set; }
        public string ColumnName { get; set; }
        public string ParentTableName { get; set; }
        public string ParentColumnName { get; set; }
        public ForeignKeyAction UpdateAction { get; set; }
        public ForeignKeyAction DeleteAction { get; set; }
    }
}

using System;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// A column filled in on insert or update (create/update date and user, machine name).
    /// </summary>
    [Serializable]
    public class MaintenanceField
    {
        public MaintenanceField()
        {
        }

        public MaintenanceField(string columnName, MaintenanceFieldType fieldType)
        {
            ColumnName = columnName;
            FieldType = fieldType;
        }

        public string ColumnName { get; set; }
        public MaintenanceFieldType FieldType { get; set; }
    }
}

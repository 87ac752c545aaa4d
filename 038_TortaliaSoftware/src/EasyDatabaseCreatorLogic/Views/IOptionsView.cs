/*
 * Declares the ten option values an options window exposes as read-write properties.
 * OptionsPresenter can fill them on load and read them back on save without knowing the window
 * type, and each property pairs with one settings key of the same name.
 */
using System.Data;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.NetDataAccessLayer.Attributes;

namespace Tortalia.EasyDatabaseCreatorLogic.Views
{
    /// <summary>
    /// The options of new tables, columns and keys, as the options window shows them
    /// </summary>
    public interface IOptionsView
    {
        bool PluralTableNames { get; set; }
        NamingConvention TableNamingConvention { get; set; }
        NamingConvention ColumnNamingConvention { get; set; }
        string PrimaryKeyConvention { get; set; }
        PrimaryKeyType PrimaryKeyType { get; set; }
        DbType PrimaryKeyDatabaseType { get; set; }
        bool AutomaticallyCreatePrimaryKey { get; set; }
        bool AutomaticallyCreateForeignKey { get; set; }
        ForeignKeyAction DefaultUpdateForeignKeyAction { get; set; }
        ForeignKeyAction DefaultDeleteForeignKeyAction { get; set; }
    }
}

/*
 * Read/write table and column naming conventions as strings, plus a schema owner name.
 */
namespace TortaliaSoftware.NetCodeGenerator.Logic.Views
{
    public interface IDatabaseNamingConventionsView
    {
        string TableNamingConvention { get; set; }
        string ColumnNamingConvention { get; set; }

        string SchemaOwner { get; set; }

    }
}

/*
 * Sets up an .xls workbook file as an OLE DB data source, with a single file field, a Provider
 * entry and four Extended Properties choices; all building and parsing come from the base class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Excel 97-2003 Connection String
    /// </summary>
    public class Excel97ConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Excel97ConnectionStringProvider()
            : base("Excel 97-2003")
        {
            HelpList.Add("http://www.connectionstrings.com/excel-2003/");
            // The file path is the only field, written as Data Source after the Provider pair, so
            // no credential pairs ever appear.
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));

            AddAdvanced("Provider", "Microsoft.ACE.OLEDB.12.0");
            string[] items = new[] {  "\"Excel 8.0; HDR=YES\"", "\"Excel 8.0; HDR=NO\"", "\"Excel 8.0; HDR=YES; IMEX=1\"", "\"Excel 8.0; HDR=NO; IMEX=1\"" };
            AddAdvanced("Extended Properties", items, "\"Excel 8.0; HDR=YES\"");

            // Being in AlwaysAdvanced lets Extended Properties be written even when unchanged,
            // provided the field checked for it is empty.
            AlwaysAdvanced.Add("Extended Properties");
            // Two filter entries, each a label and pattern pair: .xls files, then all files.
            FileFilter = "Excel Files (*.xls)|*.xls|All Files (*.*)|*.*";

        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new NotImplementedException();
        }
    }
}

/*
 * Sets up an .xlsx workbook file as an OLE DB data source, with a single file field, a Provider
 * entry and a fixed list of Extended Properties choices; building and parsing come from the base
 * class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Excel 2007 Connection String
    /// </summary>
    public class Excel2007ConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public Excel2007ConnectionStringProvider()
            : base("Excel 2007-2013")
        {
            HelpList.Add("http://www.connectionstrings.com/excel-2007/");
            // The only field is the file path, written as Data Source; with no UserId or Password
            // fields, no credentials are ever written.
            DataProperties.Add(new DataProperty(DataKey.Database, "Data Source"));

            AddAdvanced("Provider", "Microsoft.ACE.OLEDB.12.0");
            string[] items = new[] { @"""Excel 12.0 Xml; HDR=YES""", @"""Excel 12.0 Xml; HDR=NO""", @"""Excel 12.0 Xml; HDR=YES; IMEX=1""", @"""Excel 12.0 Xml; HDR=NO; IMEX=1""" };
            AddAdvanced("Extended Properties", items, @"""Excel 12.0 Xml; HDR=YES""");

            // AlwaysAdvanced allows Extended Properties to be written even when unchanged,
            // provided the field checked for it is empty.
            AlwaysAdvanced.Add("Extended Properties");
            // OpenFileDialog.Filter text alternates a label and its pattern: here .xlsx files
            // first, then all files.
            FileFilter = "Excel Files (*.xlsx)|*.xlsx|All Files (*.*)|*.*";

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

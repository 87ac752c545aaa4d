/*
 * Configures the Jet OLE DB 4.0 counterpart of the Excel 2007 provider, limited to .xls files;
 * setup runs in the same order and differs only in provider, versions, help link and filter.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using KellermanSoftware.Common;

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    public class Excel97 : BaseProvider
    {
        public Excel97()
            : base("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=dbname.xls")
        {
            HelpList.Add("http://msdn.microsoft.com/en-us/library/ms709353.aspx");
            DataProperties.Add(new DataProperty(DataKey.Database, "Extended Properties"));
            AddAdvanced("Filename", "Excel 8.0");
            AddAdvanced("Excel Version", new string[] { "Excel 8.0", "Excel 9.0", "Excel 10.0", "Excel 5.0" }, "Excel 8.0");
            AlwaysAdvanced.Add("Password");
            // Description and pattern are separated by |, which gives an .xls group plus an
            // all-files fallback.
            FileFilter = "Excel Files (*.xls)|*.xls|All Files (*.*)|*.*";
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }
    }
}

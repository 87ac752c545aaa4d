/*
 * Configures an Excel workbook connection through the ACE OLE DB 12.0 provider: the base
 * constructor takes a default connection string, then a help link, a key mapping, advanced options
 * and a file filter are registered.
 */
using System;
using System.Windows.Forms;
using System.Data.OleDb;
using KellermanSoftware.Common;

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    public class Excel2007 : BaseProvider
    {
        public Excel2007()
            : base("Provider=Microsoft.ACE.OLEDB.12.0;Data Source=dbname.xlsx")
        {
            HelpList.Add("http://msdn.microsoft.com/en-us/library/ms710964.aspx");
            DataProperties.Add(new DataProperty(DataKey.Database, "Extended Properties"));
            AddAdvanced("Filename", "Excel 12.0");
            // Excel 12.0 is both the first choice in the list and the default, and it matches the
            // value given to the Filename entry.
            AddAdvanced("Excel Version", new string[] { "Excel 12.0", "Excel 11.0", "Excel 12.0 Xml", "Excel 8.0" }, "Excel 12.0");
            AlwaysAdvanced.Add("Password");
            FileFilter = "Excel Files (*.xls;*.xlsx;*.xlsm;*.xlsb)|*.xls;*.xlsx;*.xlsm;*.xlsb|All Files (*.*)|*.*";
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }
    }
}

/*
 * Configures a provider with a Simple dialog whose default connection string holds Data Source,
 * Database, User ID and Password entries, and maps the server, user ID and password keys to their
 * keyword names.
 */
using System.Data.Odbc;
using System.Windows.Forms;
using System.Data.OleDb;
using KellermanSoftware.Common;

namespace KellermanSoftware.ManagedConnectionDialog.Providers
{
    public class WindowsAzureServiceBusProvider : BaseProvider
    {
        public WindowsAzureServiceBusProvider()
            : base("Data Source=dbserver.example;Database=SampleDb;User ID=sampleuser;Password=<password>")
        {
            HelpList.Add("http://msdn.microsoft.com/en-us/library/azure/dn509188.aspx");
            // The Server key maps to the Server keyword, while the default string names that field
            // Data Source.
            DataProperties.Add(new DataProperty(DataKey.Server, "Server"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            OverrideUserPasswordLabels = true;
        }

        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }
    }
}

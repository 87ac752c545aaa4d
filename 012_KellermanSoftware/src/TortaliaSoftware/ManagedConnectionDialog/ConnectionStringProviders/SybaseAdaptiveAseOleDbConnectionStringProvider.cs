/*
 * Registers the keywords for this OLE DB provider: server, database, user and password under their
 * OLE DB spellings, followed by two advanced entries. Provider holds the OLE DB provider name as
 * an advanced default, and Server Port Address defaults to 5000.
 */
namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the Sybase ASE OLE DB Provider connection string
    /// </summary>
    public class SybaseAdaptiveAseOleDbConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the SybaseAdaptiveAseOleDbConnectionStringProvider class.
        /// </summary>
        public SybaseAdaptiveAseOleDbConnectionStringProvider() : base("Sybase ASE OLE DB Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/sybase-adaptive/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Server Name"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User Id"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            // Provider is registered as an advanced entry with a default, not as a base
            // DataProperty.
            AddAdvanced("Provider", "Sybase.ASEOLEDBProvider");
            AddAdvanced("Server Port Address","5000");
        }

        /// <summary>
        /// Gets the dialog type of the provider
        /// </summary>
        public override DialogType DialogType
        {
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new System.NotImplementedException();
        }
    }
}

/*
 * Registers a connection type with the four basic fields (server, database, user and password)
 * under keywords such as "Data Source" and "Initial Catalog". It then adds two extra settings
 * through AddAdvanced, whose first argument is a display label and whose second is a keyword.
 * DialogType always returns Simple.
 */
namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Connection strings http://www.connectionstrings.com/sybase-adaptive-server
    /// </summary>
    public class SybaseAdaptiveAseOleDbProvider : BaseProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public SybaseAdaptiveAseOleDbProvider() : base("Sybase.ASEOLEDBProvider")
        {
            HelpList.Add("NOTE : Mono is not currently supported");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            // Unlike the DataProperties above, these entries take a label string rather than a
            // DataKey.
            AddAdvanced("Connection Timeout", "Connect Timeout");
            AddAdvanced("Encrypt Password", "WSID");
        }

        /// <summary>
        /// This provider is rendered as a simple dialog
        /// </summary>
        public override DialogType DialogType
        {
            get
            {
                return DialogType.Simple;
            }
        }
    }
}

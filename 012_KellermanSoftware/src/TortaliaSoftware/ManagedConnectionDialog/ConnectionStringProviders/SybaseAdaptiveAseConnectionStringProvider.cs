/*
 * Registers the base and advanced connection keywords this provider's dialog offers. Four base
 * properties map the server, database, user and password keys to this provider's keyword
 * spellings, with Uid and Pwd for the credentials. The long list of advanced entries gives each
 * keyword its default text, and several also pass a fixed set of allowed values. Port is the only
 * keyword here that is also put in AlwaysAdvanced, and the dialog type is Simple.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the Sybase ASE ADO.NET Data Provider connection string
    /// </summary>
    public class SybaseAdaptiveAseConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the SybaseAdaptiveAseConnectionStringProvider class.
        /// </summary>
        public SybaseAdaptiveAseConnectionStringProvider() : base("Sybase ASE ADO.NET Data Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/sybase-adaptive/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "Uid"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Pwd"));

            AddAdvanced("Port", "5000");
            // The string matches the Port entry registered just above exactly.
            AlwaysAdvanced.Add("Port");
            AddAdvanced("Charset", string.Empty);
            // With a string array, the allowed values are listed and the last argument is the
            // default. In every such call here, that default is one of the listed values.
            AddAdvanced("EncryptPassword", new String[] { "0", "1", "2" }, "0");
            AddAdvanced("Encryption", new String[] { "ssl", "none" }, "none");
            AddAdvanced("TrustedFile", string.Empty);
            AddAdvanced("Min Pool Size", "0");
            AddAdvanced("Max Pool Size", "100");
            AddAdvanced("Pooling", "true");
            AddAdvanced("ConnectionIdleTimeout", "0");
            AddAdvanced("Connection Lifetime", "0");
            AddAdvanced("HASession", new String[] { "0", "1" }, "0");
            AddAdvanced("AlternateServers", string.Empty);
            AddAdvanced("Secondary Data Source", string.Empty);
            // Secondary Server Port takes the same 5000 default as Port, and the pool sizes above
            // default to 0 and 100.
            AddAdvanced("Secondary Server Port", "5000");
            AddAdvanced("Enlist", new String[] { "0", "1" }, "1");
            AddAdvanced("DistributedTransactionProtocol", "XA");
            AddAdvanced("TightlyCoupledTransaction", new String[] { "0", "1" }, "0");
            AddAdvanced("DSURL", string.Empty);
            AddAdvanced("ClientHostName", string.Empty);
            AddAdvanced("ClientHostProc", string.Empty);
            AddAdvanced("ApplicationName", string.Empty);
            AddAdvanced("BufferCacheSize", "20");
            AddAdvanced("CodePageType", "ANSI");
            AddAdvanced("CumulativeRecordCount", "1");
            AddAdvanced("EnableBulkLoad", new String[] { "0", "1", "2", "3" }, "0");
            AddAdvanced("PacketSize", "512");
            AddAdvanced("EnableServerPacketSize", new String[] { "0", "1" }, "1");
            // The keyword text RestrictMaximum PacketSize, including its inner space, is kept
            // exactly as written.
            AddAdvanced("RestrictMaximum PacketSize", "4096");
            AddAdvanced("FetchArraySize", "25");
            AddAdvanced("LoginTimeOut", "15");
            AddAdvanced("Ping Server", "true");
            AddAdvanced("TextSize", "32000");
            AddAdvanced("UseAseDecimal", new String[] { "0", "1" }, "0");
            AddAdvanced("UseCursor", new String[] { "0", "1" }, "0");


        }

        /// <summary>
        /// Gets the dialog type of the provider
        /// </summary>
        public override DialogType DialogType
        {
            // Simple is the dialog type for this provider, unlike the Trusted type returned by the
            // SQL Server provider.
            get { return DialogType.Simple; }
        }

        public override void TestConnection()
        {
            throw new System.NotImplementedException();
        }
    }
}

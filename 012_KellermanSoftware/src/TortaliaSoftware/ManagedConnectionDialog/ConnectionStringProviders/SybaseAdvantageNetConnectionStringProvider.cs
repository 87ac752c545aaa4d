/*
 * Registers the base and advanced keywords for this .NET provider. The base properties use Data
 * Source, Initial Catalog, User ID and Password. The advanced list pairs each keyword with its
 * default text, and some entries also pass a fixed set of allowed values. ServerType defaults to
 * REMOTE and is the one keyword also placed in AlwaysAdvanced, and the dialog type is Simple.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the Sybase Advantage .NET Data Provider connection string
    /// </summary>
    public class SybaseAdvantageNetConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the SybaseAdvantageNetConnectionStringProvider.
        /// </summary>
        public SybaseAdvantageNetConnectionStringProvider() : base("Sybase Advantage .NET Data Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/sybase-advantage/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("ServerType", "REMOTE");
            // The ServerType string matches the AddAdvanced entry just above exactly.
            AlwaysAdvanced.Add("ServerType");
            AddAdvanced("ReadOnly", "FALSE");
            AddAdvanced("TrimTrailingSpaces", "FALSE");
            // For CommType, Compression and LockMode, the last argument is the default and is
            // always one of the listed values.
            AddAdvanced("CommType", new String[] { "TCP_IP", "UDP_IP", "IPX" }, "TCP_IP");
            AddAdvanced("Compression", new String[] { "ALWAYS", "INTERNET", "NEVER" }, "NEVER");
            AddAdvanced("IncrementUserCount", "False");
            AddAdvanced("LockMode", new String[] { "COMPATIBLE", "PROPRIETARY" }, "PROPRIETARY");
            AddAdvanced("ShowDeleted", "False");
            AddAdvanced("StoredProcedureConnection", "False");
            // Pooling on and pool sizes of 0 and 100 match the defaults given by the other pooled
            // providers here.
            AddAdvanced("Pooling", "True");
            AddAdvanced("Min Pool Size", "0");
            AddAdvanced("Max Pool Size", "100");
            AddAdvanced("Connection Lifetime", "0");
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

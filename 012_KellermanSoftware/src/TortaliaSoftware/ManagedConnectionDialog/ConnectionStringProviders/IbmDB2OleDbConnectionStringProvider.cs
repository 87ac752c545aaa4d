/*
 * Describes an OLE DB connection to a DB2 server with four fields, a Provider entry and two
 * options that can appear unchanged; everything else comes from the base class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// IBM DB2 IbmDb2OleDbConnectionStringProvider
    /// </summary>
    public class IbmDb2OleDbConnectionStringProvider : BaseConnectionStringProvider
    {
        public IbmDb2OleDbConnectionStringProvider()
            : base("IBM OLE DB Provider for DB2")
        {
            HelpList.Add("http://www.connectionstrings.com/ibm-db2/");
            // Server is written as Hostname, UserId as Uid and Password as Pwd, all after the
            // Provider pair that BuildConnectionString puts first.
            DataProperties.Add(new DataProperty(DataKey.Server, "Hostname"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "Uid"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Pwd"));

            AddAdvanced("Provider", "IBMDADB2");
            // Protocol and Port are in AlwaysAdvanced, so they can be written even when left
            // unchanged.
            AddAdvanced("Protocol", "TCPIP");
            AlwaysAdvanced.Add("Protocol");
            AddAdvanced("Port", "50000");
            AlwaysAdvanced.Add("Port");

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

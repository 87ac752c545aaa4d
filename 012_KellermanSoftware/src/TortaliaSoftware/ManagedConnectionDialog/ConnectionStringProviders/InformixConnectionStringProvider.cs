/*
 * Describes an Informix .NET provider connection with four fields and many options, of which only
 * Server and Service can appear unchanged. BuildConnectionString writes Host, Database, User ID
 * and password, then the options sorted by name.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    public class InformixConnectionStringProvider : BaseConnectionStringProvider
    {
        public InformixConnectionStringProvider()
            : base("IBM Informix .NET Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/informix/");
            HelpList.Add("http://publib.boulder.ibm.com/infocenter/idshelp/v111/index.jsp?topic=/com.ibm.netpr.doc/netpr.htm");
            // Database is added before Server here, but BuildConnectionString still writes the
            // Host pair before Database.
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.Server, "Host"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "password"));

            // This Server option is separate from the Server field, which is written as Host:
            // parsing "Server=a; Host=b" sets this option to a and the field to b.
            AddAdvanced("Server", "testserver");
            AddAdvanced("Service", "9401");
            AddAdvanced("Client Locale", "en_us.CP1252");
            AddAdvanced("Connection Lifetime", "0");
            AddAdvanced("Database Locale", "en_US.819");
            AddAdvanced("DELIMIDENT", "y");
            AddAdvanced("Enlist", "true");
            AddAdvanced("Exclusive", "No");
            AddAdvanced("Max Pool Size", "100");
            AddAdvanced("Min Pool Size", "0");
            AddAdvanced("Packet Size", "32767");
            AddAdvanced("Persist Security Info", "false");
            AddAdvanced("Pooling", "true");
            AddAdvanced("Single Threaded", "false");
            AddAdvanced("Skip Parsing", "false");

            // Only Server and Service are in AlwaysAdvanced; the other options appear only once
            // they differ from their defaults.
            AlwaysAdvanced.Add("Server");
            AlwaysAdvanced.Add("Service");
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

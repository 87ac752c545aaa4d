/*
 * Describes a DB2 .NET provider connection with Server, Database, UID and PWD fields plus pooling
 * and schema options; there is no Provider entry, so the built string starts with Server.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// IBM DB2 .NET provider
    /// </summary>
    public class IbmDb2NetConnectionStringProvider : BaseConnectionStringProvider
    {
        public IbmDb2NetConnectionStringProvider()
            : base("IBM DB2.NET Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/ibm-db2/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Server"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "UID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "PWD"));

            // The pool, lifetime and reset options aren't in AlwaysAdvanced, so each is written
            // only when its Data differs from its DefaultValue.
            AddAdvanced("Min Pool Size", "0");
            AddAdvanced("Max Pool Size", "9999");
            AddAdvanced("Pooling", "true");
            AddAdvanced("Connection Lifetime", "60");
            AddAdvanced("Connection Reset", "false");
            AddAdvanced("CurrentSchema", "mySchema");
            // CurrentSchema is the one option that can be written while still unchanged.
            AlwaysAdvanced.Add("CurrentSchema");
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

/*
 * Describes an OLE DB connection to a DB2 server through the DB2OLEDB Provider entry, with four
 * fields and two schema-related options; building and parsing come from the base class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// IBM DB2 MicrosoftOleDbConnectionStringProvider
    /// </summary>
    public class IbmDb2MicrosoftOleDbConnectionStringProvider : BaseConnectionStringProvider
    {
        public IbmDb2MicrosoftOleDbConnectionStringProvider()
            : base("Microsoft OLEDB provider for DB2")
        {
            HelpList.Add("http://www.connectionstrings.com/ibm-db2/");
            // Server becomes Network Address and Database becomes Initial Catalog in the built
            // string, and parsing maps those names back.
            DataProperties.Add(new DataProperty(DataKey.Server, "Network Address"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            AddAdvanced("Provider", "DB2OLEDB");
            // Package Collection and Default Schema are in AlwaysAdvanced, so their starting
            // values MyPkgCol and MySchema can be written even when left unchanged.
            AddAdvanced("Package Collection", "MyPkgCol");
            AlwaysAdvanced.Add("Package Collection");
            AddAdvanced("Default Schema", "MySchema");
            AlwaysAdvanced.Add("Default Schema");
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

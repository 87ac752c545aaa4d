/*
 * Describes an OLE DB connection to PostgreSQL with four fields, a Provider entry and a timeout
 * option; building and parsing come from the base class.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// PostgreSQL OLEDB
    /// </summary>
    public class PostgreSqlOleDbConnectionStringProvider  : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PostgreSqlOleDbConnectionStringProvider()
            : base("PostgreSQL OLEDB Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/postgresql/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            // Server is written as Data Source and Database as location, after the Provider pair
            // that BuildConnectionString puts first.
            DataProperties.Add(new DataProperty(DataKey.Database, "location"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "password"));

            AddAdvanced("Provider", "PostgreSQL OLE DB Provider");
            // timeout isn't in AlwaysAdvanced, so it is written only once it differs from its
            // DefaultValue.
            AddAdvanced("timeout", "15");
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

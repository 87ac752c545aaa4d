/*
 * Describes a PostgreSQL connection with four fields and port, pooling and lifetime options;
 * building and parsing come from the base class, with no Provider pair.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// PostgreSQL
    /// </summary>
    public class PostgreSqlDotConnectConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public PostgreSqlDotConnectConnectionStringProvider()
            : base("PostgreSQL Dot Connect Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/postgresql/");
            // Fields are written as Host, Database, User ID and Password; with no trusted field,
            // the credentials always appear when filled.
            DataProperties.Add(new DataProperty(DataKey.Server, "Host"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            // None of these options is in AlwaysAdvanced, so Port, pooling and lifetime appear
            // only when changed from their DefaultValue.
            AddAdvanced("Port", "5432");
            AddAdvanced("Pooling", "true");
            AddAdvanced("Min Pool Size", "0");
            AddAdvanced("Max Pool size", "100");
            AddAdvanced("Connection Lifetime", "0");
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

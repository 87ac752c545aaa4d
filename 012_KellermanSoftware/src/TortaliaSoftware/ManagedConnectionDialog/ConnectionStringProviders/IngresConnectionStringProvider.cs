/*
 * Describes a server connection that uses only the four base fields, written as Host, Database,
 * Uid and Pwd in that order, with no options. With no Provider entry and no trusted field, a
 * filled form builds to a string such as "Host=h; Database=d; Uid=u; Pwd=p".
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Ingres
    /// </summary>
    public class IngresConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public IngresConnectionStringProvider()
            : base("Ingres .NET Data Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/ingres/");
            // No IsTrustedConnection field is added, so Uid and Pwd are written whenever they hold
            // values.
            DataProperties.Add(new DataProperty(DataKey.Server, "Host"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "Uid"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Pwd"));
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

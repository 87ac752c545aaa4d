/*
 * Registers the keywords for this .NET provider, which has only server, user and password as base
 * properties and no database property. The advanced entries cover connection pooling: pooling is
 * on by default, the timeout defaults to 60, and pool sizes range from 0 to 100. The dialog type
 * is Simple.
 */
using System.Data.Common;
using System.Security;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the Teradata .NET Data Provider connection string
    /// </summary>
    public class TeradataConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the TeradataConnectionStringProvider class.
        /// </summary>
        public TeradataConnectionStringProvider()
            : base("Teradata .NET Data Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/teradata/");
            HelpList.Add("http://developer.teradata.com/");
            HelpList.Add("http://www.info.teradata.com/Datawarehouse/eBrowseBy.cfm?page=TeradataDatabase");
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));

            // The pooling keywords here are written without spaces, as MinPoolSize and
            // MaxPoolSize, unlike Min Pool Size in the other providers.
            AddAdvanced("ConnectionPooling", "true");
            AddAdvanced("ConnectionPoolingTimeout", "60");
            AddAdvanced("MinPoolSize", "0");
            AddAdvanced("MaxPoolSize", "100");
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

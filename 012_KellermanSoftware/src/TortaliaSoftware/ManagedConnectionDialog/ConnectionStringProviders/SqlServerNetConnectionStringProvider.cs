/*
 * Describes SQL Server connection keywords for the dialog and checks a connection built from them.
 * The constructor registers the base keywords, with two spellings each for server, database and
 * trusted mode, plus advanced keywords with their default text. The trusted-mode property decides
 * both IsTrustedConnection and the text BuildTrustedConnection writes. TestConnection opens the
 * inherited BuildConnectionString result with SqlClient.
 */
using System.Data.SqlClient;
using System.Text;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// Gets the common connection string used by the .NET Framework Data Provider for SQL Server.
    /// </summary>
    public class SqlServerNetConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Initializes a new instance of the SqlServerNetConnectionStringProvider class.
        /// </summary>
        public SqlServerNetConnectionStringProvider() : base("SQL Server .NET Provider")
        {
            HelpList.Add("http://www.connectionstrings.com/sql-server/");
            // Two spellings share DataKey.Server here, and Database and Initial Catalog below
            // share DataKey.Database the same way.
            DataProperties.Add(new DataProperty(DataKey.Server, "Server"));
            DataProperties.Add(new DataProperty(DataKey.Server, "Data Source"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Initial Catalog"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "User ID"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Password"));
            DataProperties.Add(new DataProperty(DataKey.IsTrustedConnection, "Trusted_Connection"));
            DataProperties.Add(new DataProperty(DataKey.IsTrustedConnection, "Integrated Security"));
            
            AddAdvanced("Asynchronous Processing","False");
            AddAdvanced("AttachDbFilename",string.Empty);
            AddAdvanced("Failover Partner", string.Empty);
            AddAdvanced("Packet Size", "8192");
            AddAdvanced("Persist Security Info", "False");
            AddAdvanced("Network Library", string.Empty);
            AddAdvanced("MultipleActiveResultSets", "False");
        }

        /// <summary>
        /// Gets whether the dialog should use a Trusted connection
        /// </summary>
        public override bool IsTrustedConnection
        {
            get
            {
                string val = GetValue(DataKey.IsTrustedConnection);
                // The == test is case-sensitive, so sspi counts only if cBool accepts it.
                if (ConvertUtil.cBool(val) || val == "SSPI")
                    return true;
                else
                    return false;   
            }
        }

        /// <summary>
        /// Builds the trusted connection
        /// </summary>
        public override void BuildTrustedConnection(StringBuilder sb)
        {
            DataProperty prop = GetPropertyByKey(DataKey.IsTrustedConnection);

            // With no trusted-mode property, no trusted-mode text is written at all.
            if (prop == null)
                return;

            // Integrated Security with a true or SSPI value is always written as Integrated
            // Security=SSPI, so a value of true becomes SSPI.
            if (prop.Description == "Integrated Security" && (ConvertUtil.cBool(prop.Value) || prop.Value == "SSPI"))
            {
                sb.AppendFormat("{0}=SSPI; ", prop.Description);
                return;
            }

            // Other cases, such as Trusted_Connection, keep the keyword and value as given, and
            // nothing is appended when cBool rejects the value.
            if (ConvertUtil.cBool(prop.Value))
                sb.AppendFormat("{0}={1}; ", prop.Description, prop.Value);
        }

        /// <summary>
        /// Gets the dialog type of the provider
        /// </summary>
        public override DialogType DialogType
        {
            get { return DialogType.Trusted; }
        }

        /// <summary>
        /// Tests the given connection
        /// </summary>
        public override void TestConnection()
        {
            SqlConnection sqlConn;
            // An exception from Open is how a failed test reaches the caller, and Close runs only
            // after Open succeeds.
            sqlConn = new SqlConnection(BuildConnectionString());
            sqlConn.Open();
            sqlConn.Close();
        }
    }
}

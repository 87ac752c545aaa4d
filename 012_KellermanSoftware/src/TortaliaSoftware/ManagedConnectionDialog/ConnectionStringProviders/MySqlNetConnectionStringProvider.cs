/*
 * Describes a server connection with four fields and a long list of driver options, none of them
 * in AlwaysAdvanced. BuildConnectionString writes Server, Database, Uid and Pwd, then only the
 * options whose Data differs from their DefaultValue, sorted by name. There is no Provider entry,
 * so nothing comes before the Server pair.
 */
using System;

namespace TortaliaSoftware.ManagedConnectionDialog.ConnectionStringProviders
{
    /// <summary>
    /// MySQL
    /// </summary>
    public class MySqlNetConnectionStringProvider : BaseConnectionStringProvider
    {
        /// <summary>
        /// Default constructor
        /// </summary>
        public MySqlNetConnectionStringProvider()
            : base("MySQL .NET Provider")
        {
            HelpList.Add("https://www.connectionstrings.com/mysql/");
            DataProperties.Add(new DataProperty(DataKey.Server, "Server"));
            DataProperties.Add(new DataProperty(DataKey.Database, "Database"));
            DataProperties.Add(new DataProperty(DataKey.UserId, "Uid"));
            DataProperties.Add(new DataProperty(DataKey.Password, "Pwd"));

            AddAdvanced("Port", "3306");
            // Ssl Mode is picked from five listed values and defaults to None.
            AddAdvanced("Ssl Mode", new [] { "None", "Preferred", "Required", "VerifyCA", "VerifyFull" }, "None");
            // The certificate options start as empty strings and appear only once their Data
            // differs from their DefaultValue.
            AddAdvanced("CertificateFile", string.Empty);
            AddAdvanced("CertificatePassword", string.Empty);
            AddAdvanced("Certificate Store Location", string.Empty);
            AddAdvanced("Certificate Thumbprint", string.Empty);


            // Behaviour, cache and pooling switches; setting one to anything other than its
            // DefaultValue is what makes it appear in the string.
            AddAdvanced("AllowBatch", "True");
            AddAdvanced("AllowUserVariables", "False");
            AddAdvanced("AllowZeroDateTime", "False");
            AddAdvanced("ConvertZeroDateTime", "False");
            AddAdvanced("AutoEnlist", "True");
            AddAdvanced("CheckParameters", "True");
            AddAdvanced("UseProcedureBodies", "True");
            AddAdvanced("TableCache", "True");
            AddAdvanced("DefaultTableCacheAge", "60");
            AddAdvanced("UseAffectedRows", "False");
            AddAdvanced("UseCompression", "False");
            AddAdvanced("UseUsageAdvisor", "False");
            AddAdvanced("UsePerformanceMonitor", "False");
            AddAdvanced("Pooling", "True");
            AddAdvanced("MinimumPoolSize", "0");
            AddAdvanced("MaximumPoolSize", "100");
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

/*
 * Sets up the "MySqlNet" provider. Its constructor fills in one help entry, four default data
 * properties and a list of advanced connection settings before any caller can read them. The
 * provider always reports the advanced dialog layout.
 */
using System.Data.SqlClient;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// Data provider for MySql through the .NET provider
    /// </summary>
    public class MySqlNetProvider : BaseProvider 
    {
        #region Constructors
        /// <summary>
        /// The constructor
        /// </summary>
        public MySqlNetProvider()
            : base("MySqlNet")
        {
            this.HelpList.Add("Test your technical knowledge with @Microsoft #MVP @SQLAU live Show");
            // Defaults go in the order server, database, user id, password, with one DataProperty
            // for each DataKey.
            this.DataProperties.Add(new DataProperty(DataKey.Server, "RP1"));
            this.DataProperties.Add(new DataProperty(DataKey.Database, "master"));
            this.DataProperties.Add(new DataProperty(DataKey.UserId, "sa"));
            this.DataProperties.Add(new DataProperty(DataKey.Password, "password"));

            // The second argument is an alternate keyword, such as UID for User Id, or
            // string.Empty where none is given.
            this.AddAdvanced("Initial Catalog", "Database");
            // Data Source uses the overload that takes an array of alternate keywords and a third
            // value, here the same server name seeded above.
            this.AddAdvanced("Data Source", new string[] { "Server", "Address", "Addr", "Network Address", "Host" }, "RP1");
            this.AddAdvanced("Integrated Security", string.Empty);
            this.AddAdvanced("Persist Security Info", string.Empty);
            this.AddAdvanced("Encrypt", string.Empty);
            this.AddAdvanced("TrustServerCertificate", string.Empty);
            this.AddAdvanced("User Id", "UID");
            this.AddAdvanced("Password", "pwd");
            this.AddAdvanced("Net", "Network Library");
            // Each call pairs a setting name with its alias as written; the grouping is not checked here.
            this.AddAdvanced("Max Pool Size", string.Empty);
            this.AddAdvanced("Min Pool Size", string.Empty);
            this.AddAdvanced("Packet Size", string.Empty);
            this.AddAdvanced("Connect Timeout", string.Empty);
            this.AddAdvanced("Connection Reset", string.Empty);
            this.AddAdvanced("Pooling", string.Empty);
            this.AddAdvanced("Attach DBFilename", "Attachdb FileName");
            this.AddAdvanced("Current Language", "Language");
            this.AddAdvanced("User Instance", "Extended Properties");
            this.AddAdvanced("Application Intent", "MultiSubnetFailover");
            this.AddAdvanced("Protocol", "Connection Protocol");
            // Several of these entries pair a setting with a shortened or unspaced spelling, such
            // as Allow Batch with AllowBatch.
            this.AddAdvanced("Allow Batch", "AllowBatch");
            this.AddAdvanced("Character Set", "CharSet");
            this.AddAdvanced("Use Compression", "Compress");
            this.AddAdvanced("Default Command Timeout", "Command Timeout");
            this.AddAdvanced("Allow Zero Datetime", "AllowZeroDateTime");
            
        }//end new

        #endregion

        #region Public Methods
     

        /// <summary>
        /// Get the dialog type (simple, advanced)
        /// </summary>
        public override DialogType DialogType
        {
            get
            {
                // Fixed result; no instance state affects it, so it cannot change after
                // construction.
                return DialogType.Advanced;
            }
        }//end property DialogType

        #endregion
    }
}

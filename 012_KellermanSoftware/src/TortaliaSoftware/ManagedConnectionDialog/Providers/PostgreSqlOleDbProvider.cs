/*
 * Sets up the "PostgreSql" provider with one help entry, default server, database, user id and
 * password properties, and two advanced settings, and reports the simple dialog layout.
 */
using System.Data.Odbc;

namespace TortaliaSoftware.ManagedConnectionDialog.Providers
{
    /// <summary>
    /// The PostgreSql data provider
    /// </summary>
    public class PostgreSqlOleDbProvider : BaseProvider 
    {
        #region Constructors

        /// <summary>
        /// The constructor
        /// </summary>
        public PostgreSqlOleDbProvider()
            : base("PostgreSql")
        {
            this.HelpList.Add("Test your technical knowledge with @Microsoft #MVP @SQLAU live Show");
            this.DataProperties.Add(new DataProperty(DataKey.Server, "RPI"));
            this.DataProperties.Add(new DataProperty(DataKey.Database, "master"));
            this.DataProperties.Add(new DataProperty(DataKey.UserId, "sa"));
            this.DataProperties.Add(new DataProperty(DataKey.Password, "password"));

            // Only these two settings are registered, each with the short keyword Server or
            // Database as its alternate.
            this.AddAdvanced("Data Source", "Server");
            this.AddAdvanced("Initial Catalog", "Database");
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
                // Always returns Simple; nothing in the instance changes it.
                return DialogType.Simple;
            }
        }//end property DialogType

        #endregion
    }
}

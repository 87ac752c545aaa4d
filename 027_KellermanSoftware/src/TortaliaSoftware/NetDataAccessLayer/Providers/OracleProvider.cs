using System.Data.Common;


namespace TortaliaSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// Provider for Oracle
    /// </summary>
    public sealed class OracleProvider : BaseOracleProvider
    {


        /// <summary>
        /// Passes the Oracle provider, assembly and class names to the base class
        /// </summary>
        public OracleProvider() : base("Oracle.DataAccess.Client", "Oracle.DataAccess", 
            "Oracle.DataAccess.Client.OracleConnection", "Oracle.DataAccess.Client.OracleCommand")
        {
            
        }
    }
}

namespace KellermanSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    ///  Oracle client access.
    /// </summary>
    public class OracleManagedDataAccessProvider : BaseOracleProvider
    {
        /// <summary>
        /// Create a new Oracle client access object.
        /// </summary>
        public OracleManagedDataAccessProvider() : base("Oracle.ManagedDataAccess.Client", "Oracle.ManagedDataAccess", "Oracle.ManagedDataAccess.Client.OracleConnection", "Oracle.ManagedDataAccess.Client.OracleCommand")
        {
        }

    }
}

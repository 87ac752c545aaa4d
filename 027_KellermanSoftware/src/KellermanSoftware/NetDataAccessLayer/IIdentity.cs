namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Special code for handling identities
    /// </summary>        
    public interface IIdentity
    {
        /// <summary>
        /// Returns the SQL to get the identity after an insert
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        string GetIdentitySql(string tableName);

        /// <summary>
        /// Returns the identity for the given table or -1
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        object GetIdentity(string tableName);        
    }
}

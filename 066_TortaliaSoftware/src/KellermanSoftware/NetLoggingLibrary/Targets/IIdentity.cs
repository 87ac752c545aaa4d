namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This interface encapsulates getting the last primary key generated from inserting into a table
    /// </summary>
    public interface IIdentity
    {
        /// <summary>
        /// Returns the query to retrieve the last identity
        /// </summary>
        string GetIdentitySql(string tableName);

        /// <summary>
        /// Returns the value of the last identity by executing the object returned in GetIdentitySql
        /// </summary>
        /// <param name="tableName">The name of the table to returns the last value from</param>
        object GetIdentity(string tableName);
    }
}

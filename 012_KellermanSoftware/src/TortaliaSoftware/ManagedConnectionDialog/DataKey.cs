namespace TortaliaSoftware.ManagedConnectionDialog
{
    /// <summary>
    /// A standard for the most common values found in connection strings
    /// </summary>
    public enum DataKey { 
        /// <summary>
        /// If the underlying provider supports trusted connections
        /// </summary>
        IsTrustedConnection, 

        /// <summary>
        /// The server of the connection
        /// </summary>
        Server, 

        /// <summary>
        /// The database of the connection
        /// </summary>
        Database, 

        /// <summary>
        /// The user name of the connection
        /// </summary>
        UserId, 

        /// <summary>
        /// The password of the connection
        /// </summary>
        Password, 

        /// <summary>
        /// The database of the connection, as the programs name it
        /// </summary>
        DatabaseName = Database, 

        /// <summary>
        /// The server of the connection, as the programs name it
        /// </summary>
        ServerName = Server, 

        /// <summary>
        /// The user name of the connection, as the programs name it
        /// </summary>
        UserName = UserId 
    };

}

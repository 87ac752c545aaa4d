namespace TortaliaSoftware.NetDataAccessLayer
{
    #region Using Directives

    using System;

    #endregion

    /// <summary>
    /// Summary description for NullIdentity
    /// </summary>
    public class NullIdentity : IIdentity
    {
        #region Member

        /// <summary>
        /// Shared by both members so callers see one message whichever identity operation they try.
        /// Every call throws NotSupportedException, never returns an empty or zero value.
        /// </summary>
        private const string NO_IDENTITY = "This database does not support identity columns";

        #endregion
        #region Implementation of IIdentity

        /// <summary>
        /// Get identity command
        /// </summary>
        /// <returns>Sql string</returns>
        public string GetIdentitySql(string tableName)
        {
            // Throws before the table name is read, so null or unknown names give this same error.
            throw new NotSupportedException(NO_IDENTITY);
        }

        /// <summary>
        /// Get identity value
        /// </summary>
        /// <returns>Identity value</returns>
        public object GetIdentity(string tableName)
        {
            throw new NotSupportedException(NO_IDENTITY);
        }

        #endregion
    }
}

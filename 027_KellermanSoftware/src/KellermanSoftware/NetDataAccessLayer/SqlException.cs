using System;
using System.Collections.Generic;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// A database error, with the SQL that was run and its parameters.
    /// </summary>
    [Serializable]
    public class SqlException : Exception
    {
        public SqlException(string message) : base(message)
        {
        }

        public SqlException(string message, Exception innerException) : base(message, innerException)
        {
        }

        public string Sql { get; set; }

        public Dictionary<string, object> Parameters { get; set; }
    }
}

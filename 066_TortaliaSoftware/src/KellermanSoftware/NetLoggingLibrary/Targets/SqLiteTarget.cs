using System;
using System.Data;
using System.Data.SQLite;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Logs to a SQLite database file
    /// </summary>
    [Serializable]
    public class SqLiteTarget : BaseDatabaseTarget, IAutoSetupTable, IDatabaseRolling, IIdentity
    {
        private SQLiteConnection _conn;

        /// <summary>
        /// Initializes a new instance of the <see cref="SqLiteTarget"/> class.
        /// </summary>
        public SqLiteTarget()
        {
            Name = "SqLiteTarget";
            AutoCreateTable = true;
        }

        /// <summary>
        /// Creates the table automatically
        /// </summary>
        public bool AutoCreateTable { get; set; }

        /// <summary>
        /// Gets or sets the connection on this target
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public override IDbConnection Connection
        {
            get => _conn;
            set => _conn = (SQLiteConnection)value;
        }

        /// <summary>
        /// Opens the connection for this target
        /// </summary>
        public override void OpenConnection(string connectionString)
        {
            if (_conn == null)
            {
                _conn = new SQLiteConnection(connectionString);
                _conn.Open();
            }
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        /// <summary>
        /// Inserts the log record.
        /// </summary>
        public override void InsertLogRecord(LogEntry entry)
        {
            var command = new SQLiteCommand("insert into " + TableName + "(LogDate, Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, UserName, ProcessName, CallingMethod, LineNumber) " +
                "values(@LogDate, @Message, @Additional, @ElapsedMilliseconds, @LogLevel, @MachineName, @UserName, @ProcessName, @CallingMethod, @LineNumber)", _conn);
            command.Parameters.AddWithValue("@LogDate", entry.LogDate);
            command.Parameters.AddWithValue("@Message", entry.Message);
            command.Parameters.AddWithValue("@Additional", entry.AdditionalData);
            command.Parameters.AddWithValue("@ElapsedMilliseconds", entry.ElapsedMilliseconds);
            command.Parameters.AddWithValue("@LogLevel", entry.Level.ToString());
            command.Parameters.AddWithValue("@MachineName", entry.MachineName);
            command.Parameters.AddWithValue("@UserName", entry.UserName);
            command.Parameters.AddWithValue("@ProcessName", entry.ProcessName);
            command.Parameters.AddWithValue("@CallingMethod", entry.CallingMethod);
            command.Parameters.AddWithValue("@LineNumber", entry.LineNumber);
            command.ExecuteNonQuery();

            var id = GetIdentity(TableName);
            if (id != null && id != DBNull.Value)
            {
                entry.TargetResponse.LoggingId = Convert.ToInt64(id);
            }
        }

        /// <summary>
        /// Deletes the oldest entries so that at most MaxEntries remain after the next insert
        /// </summary>
        public void RollMaxEntries()
        {
            if (MaxEntries > 0)
            {
                var command = new SQLiteCommand("delete from " + TableName + " where LogID <= (select max(LogID) from " + TableName + ") - @MaxEntries + 1", _conn);
                command.Parameters.AddWithValue("@MaxEntries", MaxEntries);
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Does the table exist?
        /// </summary>
        public bool TableExists(string tableName)
        {
            var command = new SQLiteCommand("select 1 from sqlite_master where type = 'table' and name = @TableName", _conn);
            command.Parameters.AddWithValue("@TableName", tableName ?? "");
            var value = command.ExecuteScalar();
            return value != null && value != DBNull.Value;
        }

        /// <summary>
        /// Create the table for inserting log entries
        /// </summary>
        public void CreateTable(string tableName)
        {
            var command = new SQLiteCommand("CREATE TABLE " + tableName + " (LogID INTEGER PRIMARY KEY AUTOINCREMENT, LogDate datetime NOT NULL, Message text NOT NULL, " +
                "Additional text NULL, ElapsedMilliseconds float NOT NULL, LogLevel varchar(50) NOT NULL, MachineName varchar(100) NOT NULL, " +
                "UserName varchar(100) NOT NULL, ProcessName varchar(100) NOT NULL, CallingMethod varchar(255) NULL, LineNumber varchar(100) NOT NULL)", _conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// Removes all of the data from the log table but leaves the table intact
        /// </summary>
        public override void ClearTable(string tableName)
        {
            var command = new SQLiteCommand("delete from " + tableName, _conn);
            command.ExecuteNonQuery();
        }

        /// <summary>
        /// SQL command to return the identity
        /// </summary>
        public string GetIdentitySql(string tableName)
        {
            return "select last_insert_rowid()";
        }

        /// <summary>
        /// Returns the identity of the last insert on this connection
        /// </summary>
        public object GetIdentity(string tableName)
        {
            var command = new SQLiteCommand(GetIdentitySql(tableName), _conn);
            return command.ExecuteScalar();
        }
    }
}

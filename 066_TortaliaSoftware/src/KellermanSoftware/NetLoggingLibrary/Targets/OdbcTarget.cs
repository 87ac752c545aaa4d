using System;
using System.Data;
using System.Data.Odbc;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Implements a generic ODBC log target
    /// </summary>
    [Serializable]
    public class OdbcTarget : BaseDatabaseTarget, IDatabaseRolling
    {
        /// <summary>
        /// Gets or sets the connection on this target
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public override IDbConnection Connection
        {
            get => _conn;
            set => _conn = (OdbcConnection)value;
        }

        private OdbcConnection _conn;

        /// <summary>
        /// Gets or sets the character used a a parameter begin such as "@" for sql server
        /// </summary>
        public string ParameterCharacter { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="OdbcTarget"/> class.
        /// </summary>
        public OdbcTarget()
        {
            Name = "OdbcTarget";
            ParameterCharacter = "@";
        }

        /// <summary>
        /// Inserts the log record.
        /// </summary>
        /// <param name="entry">The entry.</param>
        public override void InsertLogRecord(LogEntry entry)
        {
            string aSql = "insert into " + TableName + "(LogDate, Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, UserName, ProcessName, CallingMethod, LineNumber)" +
                "values(@LogDate, @Message,@Additional, @ElapsedMilliseconds, @LogLevel, @MachineName, @UserName, @ProcessName, @CallingMethod, @LineNumber)";
            // Every "@" in the SQL text, including any in TableName, is replaced with
            // ParameterCharacter.
            aSql = aSql.Replace("@", ParameterCharacter);

            // ODBC binds these by position, not by name, so the Add order below must match the
            // values list.
            OdbcCommand aCommand = new(aSql, _conn)
            {
                CommandType = CommandType.Text
            };
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.LogDate), OdbcType.DateTime).Value = entry.LogDate;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.Message), OdbcType.Text).Value = entry.Message;
            aCommand.Parameters.Add(ParameterCharacter + "Additional", OdbcType.Text).Value = entry.AdditionalData;
            aCommand.Parameters.Add(ParameterCharacter + "ElapsedMilliseconds", OdbcType.Real).Value = entry.ElapsedMilliseconds;
            aCommand.Parameters.Add(ParameterCharacter + "LogLevel", OdbcType.VarChar, 50).Value = entry.Level;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.MachineName), OdbcType.VarChar, 100).Value = entry.MachineName;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.UserName), OdbcType.VarChar, 100).Value = entry.UserName;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.ProcessName), OdbcType.VarChar, 100).Value = entry.ProcessName;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.CallingMethod), OdbcType.VarChar, 255).Value = entry.CallingMethod;
            aCommand.Parameters.Add(ParameterCharacter + nameof(entry.LineNumber), OdbcType.VarChar, 100).Value = entry.LineNumber;

            aCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Deletes the log entries over the maxEntries if the max entries setting is greater than 0
        /// </summary>
        public void RollMaxEntries()
        {
            if (MaxEntries > 0)
            {
                // Keeps rows whose LogID is above max minus (MaxEntries + 1); with max 100 and
                // MaxEntries 10, rows up to 89 are deleted, so 11 remain.
                string cmd = "delete from " + TableName + " where LogId <= (select max(LogID) from " + TableName + ") - " + (MaxEntries + 1);
                OdbcCommand aCommand = new(cmd, _conn)
                {
                    CommandType = CommandType.Text
                };

                aCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Opens the connection for this target
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        public override void OpenConnection(string connectionString)
        {
            if (_conn == null)
            {
                _conn = new OdbcConnection(connectionString);
                _conn.Open();
            }
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

        /// <summary>
        /// Removes all of the data from the log table but leaves the table intact
        /// </summary>
        public override void ClearTable(string tableName)
        {
            string aSql = "delete from " + tableName;
            OdbcCommand aCommand = new(aSql, _conn)
            {
                CommandType = CommandType.Text
            };
            aCommand.ExecuteNonQuery();
        }
    }
}

/*
 * Writes log entries to a Microsoft Access database through OleDb, one row per entry, and can
 * create, empty and trim its table. OpenConnection opens or reuses the single connection that the
 * other methods run on, so it must be called first. InsertLogRecord lets the COUNTER column assign
 * LogID, then reads it back with SELECT @@IDENTITY on the same connection and stores it as the
 * entry's LoggingId.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Data.OleDb;
namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class MsAccessTarget : BaseDatabaseTarget, IDatabaseRolling, IAutoSetupTable, IIdentity
    {
        private OleDbConnection _conn = null;
  
        public bool AutoCreateTable { get; set; }


        public MsAccessTarget()
        {
            Name = "MsAccessTarget";
            AutoCreateTable = true;
        }

        [XmlIgnore]
        public override IDbConnection Connection
        {
            get
            {
                return _conn;
            }
            set
            {
                // The cast throws InvalidCastException if the assigned connection is not an
                // OleDbConnection.
                _conn = (OleDbConnection) value;
            }
        }

        public override void InsertLogRecord(LogEntry entry)
        {
            // OleDb binds '?' by position, and the parameter names are only labels, so the Add
            // calls must follow the column list order. LogID is left out because the COUNTER
            // column fills it.
            OleDbCommand cmd = new OleDbCommand("insert into " + TableName +
                                                "(LogDate, Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, UserName, ProcessName, CallingMethod, LineNumber )"
                                                +
                                                "values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
                _conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("@LogDate", OleDbType.Date).Value = entry.LogDate;
            cmd.Parameters.Add("@Message", OleDbType.LongVarWChar).Value = entry.Message;
            cmd.Parameters.Add("@Additional", OleDbType.LongVarWChar).Value = entry.AdditionalData;
            cmd.Parameters.Add("@ElapsedMilliseconds", OleDbType.Double).Value = entry.ElapsedMilliseconds;
            // The level is stored by its enum name, for example "WARN".
            cmd.Parameters.Add("@LogLevel", OleDbType.VarWChar, 50).Value = entry.Level.ToString();
            cmd.Parameters.Add("@MachineName", OleDbType.VarWChar, 100).Value = entry.MachineName;
            cmd.Parameters.Add("@UserName", OleDbType.VarWChar, 100).Value = entry.UserName;
            cmd.Parameters.Add("@ProcessName", OleDbType.VarWChar, 100).Value = entry.ProcessName;
            cmd.Parameters.Add("@CallingMethod", OleDbType.VarWChar, 255).Value = entry.CallingMethod;
            cmd.Parameters.Add("@LineNumber", OleDbType.VarWChar, 100).Value = entry.LineNumber;
            cmd.ExecuteNonQuery();


            // @@IDENTITY returns the last counter value created on this connection, so it must run
            // on _conn right after the insert.
            var result = GetIdentity(TableName);

            if (result != DBNull.Value)
                entry.TargetResponse.LoggingId = Convert.ToInt64(result);
        }


        public void RollMaxEntries()
        {
            // A MaxEntries of 0 or less turns trimming off.
            if (MaxEntries > 0)
            {
                // Worked example: with MaxEntries = 100 and a highest LogID of 500, rows with
                // LogId <= 500 - 101 = 399 are deleted, which keeps IDs 400 to 500.
                string query = "delete from " + TableName + " where LogId <= (select max(LogID) from " + TableName + ") - " + ( MaxEntries + 1);

                OleDbCommand cmd = new OleDbCommand(query, _conn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        public bool TableExists(string tableName)
        {
            // The restrictions for the Columns collection are catalog, schema, table and column.
            // Filling only the table slot matches any column of that table, so a row count above
            // zero means the table exists.
            string[] restrictions = new string[4] { null, null, tableName, null };
            return _conn.GetSchema("Columns", restrictions).Rows.Count > 0;
        }

        public void CreateTable(string tableName)
        {

            // CallingMethod is the only nullable column. LogID is a COUNTER, which Access numbers
            // itself.
            OleDbCommand cmd = new OleDbCommand("CREATE TABLE " + tableName +
                                                " (LogID COUNTER CONSTRAINT PrimaryKey PRIMARY KEY NOT NULL ," +
                                                "\tLogDate datetime NOT NULL , Message Memo NOT NULL, Additional Memo NOT NULL, ElapsedMilliseconds Double  NOT NULL , LogLevel Text(50) NOT NULL , MachineName Text(100) NOT NULL, UserName Text(100) NOT NULL ,\tProcessName Text(100) NOT NULL , CallingMethod Text(255) NULL, LineNumber Text(100) NOT NULL )"
                , _conn);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
        }

        public override void OpenConnection(string connectionString)
        {
            // A connection supplied through the Connection setter is reused. It is reopened only
            // when its state is Closed.
            if (_conn == null)
            {
                _conn = new OleDbConnection(connectionString);
                _conn.Open();
            }
            else
            {
                if (_conn.State == ConnectionState.Closed)
                {
                    _conn.Open();
                }
            }
        }

        public override void ClearTable(string tableName)
        {
            // Deleting rows does not by itself reset the COUNTER, so new LogIDs keep rising from
            // where they were.
            OleDbCommand cmd = new OleDbCommand("delete from " + tableName, _conn);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
        }

        public string GetIdentitySql(string tableName)
        {
            // The table name is not used, because @@IDENTITY is tracked per connection, not per
            // table.
            return "SELECT @@IDENTITY";
        }

        public object GetIdentity(string tableName)
        {
            OleDbCommand cmd = new OleDbCommand(GetIdentitySql(tableName), _conn);
            cmd.CommandType = CommandType.Text;
            return cmd.ExecuteScalar();
        }

    }
}

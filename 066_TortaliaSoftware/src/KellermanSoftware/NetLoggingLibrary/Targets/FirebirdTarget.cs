/*
 * Writes log entries to a Firebird database through ODBC, one row per entry, and can create, empty
 * and trim its table. OpenConnection opens or reuses the single connection that every other method
 * runs its commands on, so it must be called first. InsertLogRecord takes LogID from the table's
 * sequence. It then reads that sequence's current value back through GetIdentity and stores it as
 * the entry's LoggingId. CreateTable builds both the table and the sequence named after it, and
 * the insert and the identity query depend on that sequence.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Data.Odbc;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class FirebirdTarget : BaseDatabaseTarget, IDatabaseRolling, IAutoSetupTable, IIdentity
    {
        /// <summary>
        /// Every command in the class uses this connection. It stays null until OpenConnection or
        /// the Connection setter assigns it.
        /// </summary>
        private OdbcConnection _conn = null;

        public bool AutoCreateTable { get; set; }

        public FirebirdTarget()
        {
            Name = "FirebirdTarget";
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
                // OdbcConnection.
                _conn = (OdbcConnection)value;
            }
        }

        public override void InsertLogRecord(KellermanSoftware.NetLoggingLibrary.LogEntry entry)
        {
            // ODBC binds the '?' markers by position, not by name, so the ten Add calls below must
            // stay in the order of this column list. LogID is drawn from the sequence TableName +
            // "_SEQ", which must already exist.
            OdbcCommand cmd = new OdbcCommand(
                "INSERT INTO " + TableName +
                " (LogID, LogDate, Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, UserName, ProcessName, CallingMethod, LineNumber) " +
                " VALUES ( NEXT VALUE FOR " + TableName + "_SEQ , ?, ?, ?, ?, ?,  ?, ?, ?, ?, ? ); ",
                _conn);
            cmd.CommandType = CommandType.Text;
            cmd.Parameters.Add("?", OdbcType.DateTime).Value = entry.LogDate;
            cmd.Parameters.Add("?", OdbcType.Text).Value = entry.Message;
            cmd.Parameters.Add("?", OdbcType.Text).Value = entry.AdditionalData;
            cmd.Parameters.Add("?", OdbcType.Real).Value = entry.ElapsedMilliseconds;
            cmd.Parameters.Add("?", OdbcType.VarChar, 50).Value = entry.Level;
            cmd.Parameters.Add("?", OdbcType.VarChar, 100).Value = entry.MachineName;
            cmd.Parameters.Add("?", OdbcType.VarChar, 100).Value = entry.UserName;
            cmd.Parameters.Add("?", OdbcType.VarChar, 100).Value = entry.ProcessName;
            cmd.Parameters.Add("?", OdbcType.VarChar, 255).Value = entry.CallingMethod;
            cmd.Parameters.Add("?", OdbcType.VarChar, 100).Value = entry.LineNumber;
            cmd.ExecuteNonQuery();
            
            // This runs after the insert, so it reads the sequence's current number. A DBNull
            // result leaves LoggingId unchanged.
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

                OdbcCommand cmd = new OdbcCommand(query, _conn);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
            }
        }

        public bool TableExists(string tableName)
        {
            string sql = "SELECT 1\r\nFROM RDB$RELATIONS\r\nWHERE RDB$SYSTEM_FLAG = 0\r\nAND RDB$VIEW_BLR IS NULL\r\nAND RDB$RELATION_NAME = ?";

            OdbcCommand cmd = new OdbcCommand(sql, _conn);
            cmd.CommandType = CommandType.Text;
            // Firebird stores unquoted identifiers in upper case in RDB$RELATION_NAME, hence
            // ToUpper. The system-flag and view-BLR tests limit the match to user tables,
            // excluding system tables and views.
            cmd.Parameters.Add("?", OdbcType.VarChar).Value = tableName.ToUpper();
            var result = cmd.ExecuteScalar();

            // ExecuteScalar returns null when no row matches.
            return result != null && result != DBNull.Value;
        }

        public void CreateTable(string tableName)
        {
            // The LogDate column is created as TIMESTAMP, matching the DateTime the insert binds.
            OdbcCommand cmd = new OdbcCommand(
                "CREATE TABLE " + tableName + 
                " (LogID BIGINT NOT NULL, PRIMARY KEY (LogID)," +
                "LogDate TIMESTAMP, Message VARCHAR(8000), Additional VARCHAR(8000), ElapsedMilliseconds FLOAT, LogLevel VARCHAR(50), MachineName VARCHAR(100), UserName VARCHAR(100), ProcessName VARCHAR(100), CallingMethod VARCHAR(255), LineNumber VARCHAR(100))", _conn);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();


            // This name must match the one that InsertLogRecord and GetIdentitySql build from the
            // table name.
            OdbcCommand cmdCreateSeq = new OdbcCommand($"CREATE SEQUENCE {tableName}_SEQ", _conn);
            cmdCreateSeq.CommandType = CommandType.Text;
            cmdCreateSeq.ExecuteNonQuery();

            OdbcCommand cmseSeqRestart = new OdbcCommand($"ALTER SEQUENCE {tableName}_SEQ RESTART WITH 1", _conn);
            cmseSeqRestart.CommandType = CommandType.Text;
            cmseSeqRestart.ExecuteNonQuery();
        }

        public override void OpenConnection(string connectionString)
        {
            // A connection supplied through the Connection setter is reused. It is reopened only
            // when its state is Closed.
            if (_conn == null)
            {
                _conn = new OdbcConnection(connectionString);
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
            // This removes every row but leaves the sequence alone, so new LogIDs continue from
            // its current value.
            OdbcCommand cmd = new OdbcCommand("delete from " + tableName, _conn);
            cmd.CommandType = CommandType.Text;
            cmd.ExecuteNonQuery();
        }

        public string GetIdentitySql(string tableName)
        {
            // gen_id with an increment of 0 returns the current value without advancing it.
            // rdb$database has exactly one row, so the query yields a single value.
            return $"select gen_id({tableName}_SEQ, 0) from rdb$database";
        }

        public object GetIdentity(string tableName)
        {
            OdbcCommand cmd = new OdbcCommand(GetIdentitySql(tableName), _conn);
            cmd.CommandType = CommandType.Text;
            return cmd.ExecuteScalar();
        }
    }
}

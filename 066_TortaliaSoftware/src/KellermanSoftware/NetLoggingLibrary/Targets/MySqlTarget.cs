using System;
using System.Data;
using System.Data.Odbc;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This class supports the MySQL target
    /// </summary>
    public class MySqlTarget : BaseDatabaseTarget, IAutoSetupTable, IAutoSetupStoredProcedure, IIdentity
    {
        /// <summary>Gets or sets the stored procedure name.</summary>
        /// <value>The name of the stored procedure.</value>
        public string StoredProcedureName { get; set; }

        /// <summary>
        /// Creates the stored procedure automatically
        /// </summary> 
        public bool AutoCreateStoredProcedure { get; set; }

        /// <summary>
        /// Creates the table automatically
        /// </summary>
        public bool AutoCreateTable { get; set; }

        /// <summary>
        /// Initializes a new instance of the <see cref="MySqlTarget"/> class.
        /// </summary>
        public MySqlTarget()
        {
            Name = "MySqlTarget";
            AutoCreateStoredProcedure = true;
            AutoCreateTable = true;
            // The procedure name is derived from the table name here and again in the TableName
            // setter, so both stay in step; setting StoredProcedureName afterwards overrides it
            // until TableName changes again.
            StoredProcedureName = "SPINSERT" + TableName.ToUpper();
        }

        /// <summary>
        /// Gets or sets the connection on this target
        /// </summary>
        [System.Xml.Serialization.XmlIgnore()]
        public override IDbConnection Connection
        {
            get => _conn;
            // The cast throws InvalidCastException for any connection that is not an
            // OdbcConnection.
            set => _conn = (OdbcConnection)value;
        }

        private OdbcConnection _conn;

        /// <summary>
        /// Gets or sets the name of the table to save the log to
        /// </summary>
        public override string TableName
        {
            get => base.TableName;
            set
            {
                base.TableName = value;
                // Upper-casing the table name gives, for example, "SPINSERTLOGS" for a table named
                // "logs".
                StoredProcedureName = "SPINSERT" + TableName.ToUpper();
            }
        }

        /// <summary>
        /// Opens the connection for this target
        /// </summary>
        /// <param name="connectionString">The connection string</param>
        public override void OpenConnection(string connectionString)
        {
            // A connection is created only once; later calls reopen it only when it is Closed, and
            // any other state such as Broken is left as it is.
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

        /// <summary>Inserts the log record.</summary>
        /// <param name="entry">The entry.</param>
        public override void InsertLogRecord(LogEntry entry)
        {
            // The eleven placeholders are bound by position, so the Add calls below must stay in
            // the same order as the procedure's parameter list.
            OdbcCommand myCommand = new("call " + StoredProcedureName + "(?,?,?,?,?,?,?,?,?,?,?)", _conn)
            {
                CommandType = CommandType.StoredProcedure
            };

            // The date goes in as a "yyyy-MM-dd HH:mm:ss" string, so fractions of a second are
            // dropped.
            myCommand.Parameters.Add("pLogDate", OdbcType.DateTime).Value = entry.LogDate.ToString("yyyy-MM-dd HH:mm:ss");
            myCommand.Parameters.Add("pMessage", OdbcType.Text).Value = entry.Message.Replace("'", "'");
            myCommand.Parameters.Add("pAdditional", OdbcType.Text).Value = entry.AdditionalData.Replace("'", "'");
            myCommand.Parameters.Add("pElapsedMilliseconds", OdbcType.Double).Value = entry.ElapsedMilliseconds;
            myCommand.Parameters.Add("pLogLevel", OdbcType.VarChar, 50).Value = entry.Level;
            myCommand.Parameters.Add("pMachineName", OdbcType.VarChar, 100).Value = entry.MachineName;
            myCommand.Parameters.Add("pUserName", OdbcType.VarChar, 100).Value = entry.UserName;
            myCommand.Parameters.Add("pProcessName", OdbcType.VarChar, 100).Value = entry.ProcessName;
            myCommand.Parameters.Add("pCallingMethod", OdbcType.VarChar, 255).Value = entry.CallingMethod;
            myCommand.Parameters.Add("pLineNumber", OdbcType.VarChar, 100).Value = entry.LineNumber;
            // A MaxEntries of zero or less makes the procedure skip its trimming block and only
            // insert.
            myCommand.Parameters.Add("pMaxEntries", OdbcType.Int).Value = MaxEntries;

            // The procedure's DELETE reads the session variable @MaxEntries, so it is set on this
            // connection before the call.
            using (OdbcCommand setMaxEntries = new("SET @MaxEntries = ?", _conn) { CommandType = CommandType.Text })
            {
                setMaxEntries.Parameters.Add("MaxEntries", OdbcType.Int).Value = MaxEntries;
                setMaxEntries.ExecuteNonQuery();
            }

            myCommand.ExecuteNonQuery();

            // LAST_INSERT_ID is per connection, so this must run on the same connection straight
            // after the insert.
            var id = GetIdentity(TableName);
            // LoggingId is set only when the identity query returns a value other than DBNull.
            if (id != DBNull.Value)
            {
                entry.TargetResponse.LoggingId = Convert.ToInt64(id);
            }
        }

        /// <summary>
        /// Returns true if the stored procedure exists and false otherwise
        /// </summary>
        /// <param name="storedProcedureName">The name of the stored procedure</param>
        /// <returns>True if it exists and false otherwise</returns>
        public bool StoredProcedureExists(string storedProcedureName)
        {
            // LIKE treats "_" and "%" in the procedure name as wildcards, so a near match can also
            // count as existing.
            OdbcCommand myCommand = new("SELECT routine_name FROM INFORMATION_SCHEMA.ROUTINES WHERE routine_schema = ? AND routine_name LIKE ?", _conn)
            {
                CommandType = CommandType.Text
            };
            // The schema comes from the Database= part of ConnectionString; without one it is an
            // empty string and no row can match.
            myCommand.Parameters.Add("routine_schema", OdbcType.VarChar).Value = ExtractDatabaseName(ConnectionString);
            myCommand.Parameters.Add("routine_name", OdbcType.VarChar).Value = storedProcedureName ?? "";

            OdbcDataAdapter myAdapter = new(myCommand);
            DataSet myDataSet = new();

            myAdapter.Fill(myDataSet);

            // True when at least one row matches; a null name is searched as an empty string.
            return (myDataSet.Tables.Count > 0) && (myDataSet.Tables[0].Rows.Count > 0);
        }

        /// <summary>Creates the stored procedure.</summary>
        /// <param name="storedProcedureName">Name of the stored procedure.</param>
        /// <param name="tableName">Name of the table to insert.</param>
        public void CreateStoredProcedure(string storedProcedureName, string tableName)
        {
            // The procedure is created under the StoredProcedureName property, not the
            // storedProcedureName argument, while tableName is written straight into the SQL.
            string aSql = "CREATE PROCEDURE " + StoredProcedureName + " (IN pLogDate DateTime,IN pMessage LONGTEXT, IN pAdditional LONGTEXT, IN pElapsedMilliseconds FLOAT,IN pLogLevel varchar(50),IN pMachineName varchar(100),IN pUserName varchar(100),IN pProcessName varchar(100),IN pCallingMethod varchar(255), IN pLineNumber varchar(100), IN pMaxEntries INT)";
            aSql += "BEGIN";
            aSql += " IF (pMaxEntries > 0)";
            aSql += " THEN";
            aSql += " BEGIN";
            aSql += " SET @val = pMaxEntries;";
            // TempTable is a per-session temporary table, created and then dropped inside the same
            // call.
            aSql += " DROP TEMPORARY TABLE IF EXISTS TempTable;";
            aSql += " CREATE TEMPORARY TABLE TempTable(ID INT);";
            aSql += " PREPARE STMT FROM 'Insert Into TempTable Select LogID From " + tableName + " order by LogID Desc LIMIT ?';";
            aSql += " EXECUTE STMT USING @val;";
            // Trimming uses the highest LogID before this insert, so the window assumes LogID
            // values have no large gaps.
            aSql += " SET @maxVal = (SELECT MAX(LogID) FROM " + tableName + ");";
            aSql += " DELETE FROM " + tableName + " where LogID <= @maxVal - @MaxEntries + 1 and @MaxEntries > 0;";
            aSql += " DROP TEMPORARY TABLE TempTable;";
            aSql += " END;";
            aSql += " END IF;";
            aSql += " INSERT INTO " + tableName + " (LogDate,Message,Additional,ElapsedMilliseconds,LogLevel,MachineName,UserName,ProcessName,CallingMethod,LineNumber) " +
                    "\tValues (pLogDate,pMessage,pAdditional,pElapsedMilliseconds,pLogLevel,pMachineName,pUserName,pProcessName,pCallingMethod,pLineNumber);";
            aSql += " END;";

            ExecuteNonQuery(aSql);
        }

        /// <summary>Checks if table exists.</summary>
        /// <param name="tableName">Name of the table.</param>
        /// <returns></returns>
        public bool TableExists(string tableName)
        {
            OdbcCommand myCommand = new("SELECT table_name FROM INFORMATION_SCHEMA.TABLES WHERE table_schema = ? AND table_name LIKE ?", _conn)
            {
                CommandType = CommandType.Text
            };
            // The schema is read from the open connection's own string here, unlike
            // StoredProcedureExists, which reads ConnectionString.
            myCommand.Parameters.Add("table_schema", OdbcType.VarChar).Value = ExtractDatabaseName(_conn.ConnectionString);
            myCommand.Parameters.Add("table_name", OdbcType.VarChar).Value = tableName ?? "";

            OdbcDataAdapter myAdapter = new(myCommand);
            DataSet myDataSet = new();

            myAdapter.Fill(myDataSet);

            return (myDataSet.Tables.Count > 0) && (myDataSet.Tables[0].Rows.Count > 0);
        }

        /// <summary>
        /// Creates the table.
        /// </summary>
        /// <param name="tableName">Name of the table.</param>
        public void CreateTable(string tableName)
        {
            // LogID is INT AUTO_INCREMENT, and the column lengths match the parameter sizes
            // used in InsertLogRecord.
            string aSql = $"CREATE TABLE {tableName} (LogID INT NOT NULL AUTO_INCREMENT,LogDate datetime NOT NULL ,Message LONGTEXT NOT NULL,Additional LONGTEXT NULL,ElapsedMilliseconds FLOAT NOT NULL ,LogLevel varchar(50) NOT NULL ,MachineName varchar(100) NOT NULL,UserName varchar(100) NOT NULL,ProcessName varchar(100) NOT NULL ,CallingMethod varchar(255) NULL,LineNumber varchar(100) NOT NULL ,PRIMARY KEY (LogID));";
            OdbcCommand myCommand = new(aSql, _conn)
            {
                CommandType = CommandType.Text
            };

            myCommand.ExecuteNonQuery();
        }

        /// <summary>Executes the non query.</summary>
        /// <param name="sql">The SQL.</param>
        private void ExecuteNonQuery(string sql)
        {
            OdbcCommand myCommand = new(sql, _conn)
            {
                CommandType = CommandType.Text
            };

            myCommand.ExecuteNonQuery();
        }

        /// <summary>Extracts the database name.</summary>
        /// <param name="connectionString">The connection string.</param>
        /// <returns></returns>
        private string ExtractDatabaseName(string connectionString)
        {
            // This check is case-insensitive, so "database=logs" or "Database=logs" both match;
            // any key that contains DATABASE also matches.
            if (!connectionString.ToUpper().Contains("DATABASE"))
            {
                return "";
            }

            // The text is cut from the first DATABASE to the next semicolon, then everything after
            // "="; "Server=x;Database=logs;Uid=u" gives "logs".
            string databaseName = connectionString.Substring(connectionString.ToUpper().IndexOf("DATABASE", StringComparison.Ordinal));
            int semiIndex = databaseName.IndexOf(";", StringComparison.Ordinal);
            if (semiIndex >= 0)
            {
                databaseName = databaseName.Substring(0, semiIndex);
            }

            databaseName = databaseName.Substring(databaseName.IndexOf("=", StringComparison.Ordinal) + 1);
            return databaseName;
        }

        /// <summary>
        /// Removes all of the data from the log table but leaves the table intact
        /// </summary>
        public override void ClearTable(string tableName)
        {
            // TRUNCATE empties the table and, in MySQL, resets AUTO_INCREMENT, so LogID starts
            // again from 1.
            OdbcCommand myCommand = new("Truncate Table " + tableName, _conn)
            {
                CommandType = CommandType.Text
            };

            myCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Gets the identity SQL.  For example SELECT SCOPE_IDENTITY() for Microsoft SQL
        /// </summary>
        /// <value>The identity SQL.</value>
        public string GetIdentitySql(string tableName)
        {
            // The tableName argument is ignored, since MySQL returns the last identity for the
            // connection.
            return "SELECT LAST_INSERT_ID();";
        }

        /// <summary>
        /// Returns the identity record for this target
        /// </summary>
        /// <returns>The last identity in this table</returns>
        public object GetIdentity(string tableName)
        {
            OdbcCommand myCommand = new(GetIdentitySql(tableName), _conn)
            {
                CommandType = CommandType.Text
            };

            return myCommand.ExecuteScalar();
        }
    }
}

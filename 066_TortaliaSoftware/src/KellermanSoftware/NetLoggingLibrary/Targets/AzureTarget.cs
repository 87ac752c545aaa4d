/*
 * Writes log entries as rows of a SQL Server table, with every command run on the one shared
 * SqlConnection held in _conn. The base class's LogMessage drives the calls in order: it validates
 * settings, opens the connection, checks and creates the table once through TableExists and
 * CreateTable when AutoCreateTable is set, trims old rows with RollMaxEntries, then calls
 * InsertLogRecord. UseDateTimeOffset has to hold the same value when the table is created and when
 * rows are inserted, so that the LogDate column and parameter types agree.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Linq;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    [Serializable]
    public class AzureTarget : BaseDatabaseTarget, IDatabaseRolling, IAutoSetupTable
    {
        /// <summary>
        /// The connection is either assigned through Connection or created by
        /// OpenConnection(string), and it stays open between log calls until the base class closes
        /// it.
        /// </summary>
        private SqlConnection _conn;

        #region AutoSetupTable
        /// <summary>
        /// Automatically create the table if it does not exist
        /// </summary>
        public bool AutoCreateTable { get; set; }


        /// <summary>
        /// If true the date column will be datetimeoffset (Sql 2008) or later, else it will be datetime
        /// </summary>
        public bool UseDateTimeOffset { get; set; }

        #endregion

        #region Constructor

        public AzureTarget()
            : base()
        {
            Name = "AzureTarget";
            // Defaults to true, so the first logged message creates the table if it is missing.
            AutoCreateTable = true;
        }

        #endregion

        #region Implementation
        /// <summary>
        /// Connection object
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        public override IDbConnection Connection
        {
            get
            {
                return _conn;
            }
            set
            {
                // An explicit cast, so assigning any IDbConnection that is not a SqlConnection
                // throws InvalidCastException, while null is stored as is.
                _conn = (SqlConnection)value;
            }
        }

        /// <summary>
        /// Inserts a log record in the database
        /// </summary>
        /// <param name="entry"></param>
        public override void InsertLogRecord(LogEntry entry)
        {

            // Needs _conn to be open already; the base LogMessage opens it before this is reached.
            // The ten named parameters added below fill the fixed column list, and their order
            // there does not matter because they are bound by name.
            SqlCommand newSqlCommand = new SqlCommand("insert into " + TableName +
                "(LogDate, Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, " +
                "UserName, ProcessName, CallingMethod, LineNumber )" +
                "values(@LogDate,@Message,@Additional,@ElapsedMilliseconds,@LogLevel,@MachineName,@UserName,@ProcessName,@CallingMethod,@LineNumber)", _conn);

            newSqlCommand.CommandType = CommandType.Text;

            newSqlCommand.Parameters.Add("@Message", SqlDbType.Text).Value = entry.Message;
            newSqlCommand.Parameters.Add("@Additional", SqlDbType.Text).Value = entry.AdditionalData;

            // The LogDate parameter type follows the same flag that CreateTable uses to choose the
            // column type, datetime or datetimeoffset.
            if (UseDateTimeOffset)
            {
                newSqlCommand.Parameters.Add("@LogDate", SqlDbType.DateTimeOffset).Value = entry.LogDate;
            }
            else
            {
                newSqlCommand.Parameters.Add("@LogDate", SqlDbType.DateTime).Value = entry.LogDate;
            }

            newSqlCommand.Parameters.Add("@ElapsedMilliseconds", SqlDbType.Float).Value = entry.ElapsedMilliseconds;
            newSqlCommand.Parameters.Add("@LogLevel", SqlDbType.VarChar, 50).Value = entry.Level;
            newSqlCommand.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = entry.UserName;
            newSqlCommand.Parameters.Add("@MaxEntries", SqlDbType.Int).Value = MaxEntries;

            newSqlCommand.Parameters.Add("@ProcessName", SqlDbType.VarChar, 100).Value = entry.ProcessName;
            newSqlCommand.Parameters.Add("@CallingMethod", SqlDbType.VarChar, 255).Value = entry.CallingMethod;
            newSqlCommand.Parameters.Add("@MachineName", SqlDbType.VarChar, 100).Value = entry.MachineName;
            newSqlCommand.Parameters.Add("@LineNumber", SqlDbType.VarChar, 100).Value = entry.LineNumber;

            newSqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// Rolls the max entries
        /// </summary>
        public void RollMaxEntries()
        {
            // A MaxEntries of zero or less turns trimming off, so the table grows without limit.
            if (MaxEntries > 0)
            {
                // Deletes by identity value, not by row count. With a max LogID of 1000 and
                // MaxEntries of 100, rows with LogId up to 899 are removed and ids 900 to 1000
                // remain; gaps in the identity values leave fewer rows than that.
                var sqlCommand = new SqlCommand("delete from " + TableName +
                    " where LogId <= (select max(LogID) from " + TableName + ") - " + (MaxEntries + 1).ToString(), _conn)
                {
                    CommandType = CommandType.Text
                };

                sqlCommand.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Returns true if the table exists
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public bool TableExists(string tableName)
        {
            // The whole tableName is compared with TABLE_NAME, or with TABLE_SCHEMA.TABLE_NAME when
            // it carries a schema prefix such as "log.tblLog".
            var command = new SqlCommand("SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND (TABLE_NAME=@TableName OR TABLE_SCHEMA + '.' + TABLE_NAME=@TableName)", _conn) { CommandType = CommandType.Text };
            // A null name is sent as DBNull, which matches no row, so the method returns false.
            command.Parameters.Add("@TableName", SqlDbType.NVarChar, 128).Value = (object)tableName ?? DBNull.Value;
            var adapter = new SqlDataAdapter(command);
            var set = new DataSet();
            adapter.Fill(set);

            // Only the existence of a row matters; the query selects a constant.
            return set.Tables.Count > 0 && set.Tables[0].Rows.Count > 0;
        }

        /// <summary>
        /// Create the table with the specified name
        /// </summary>
        /// <param name="tableName"></param>
        public void CreateTable(string tableName)
        {
            string fullTableName;
            string normalTableName;
            string query;
            // A name such as "log.tblLog" becomes [log].[tblLog] with the key name PK_tblLog; a
            // name without a dot goes into the dbo schema.
            if (tableName.Contains("."))
            {
                var pieces = tableName.Split('.');
                fullTableName = $"[{pieces[0]}].[{pieces[1]}]" ;
                normalTableName = pieces[1];
            }
            else
            {
                fullTableName = $"[dbo].[{tableName}]";
                normalTableName = tableName;
            }

            query = $"CREATE TABLE {fullTableName} ([LogID] [int] IDENTITY (1, 1) NOT NULL ,"
                    + "\t[LogDate] [datetime] NOT NULL , [Message] [text] NOT NULL,"
                    + "\t[Additional] [text] NULL, \t[ElapsedMilliseconds] [float] NOT NULL ,"
                    + "\t[LogLevel] [varchar] (50) NOT NULL , [MachineName] [varchar] (100) NOT NULL,"
                    + "\t[UserName] [varchar] (100) NOT NULL ,"
                    + "\t[ProcessName] [varchar] (100) NOT NULL ,"
                    + "[CallingMethod] [varchar] (255) NULL ,[LineNumber] [varchar] (100) NOT NULL )";

            if (UseDateTimeOffset)
            {
                // The only "[datetime]" token in the script is the LogDate column, so only that
                // column changes type.
                query = query.Replace("[datetime]", "[datetimeoffset]");
            }
            var sqlCommand = new SqlCommand(query, _conn)
            {
                CommandType = CommandType.Text
            };
            sqlCommand.ExecuteNonQuery();

            // Runs as a second command, so the table from the first command must already exist;
            // the key name uses the part without the schema.
            sqlCommand = new SqlCommand($"ALTER TABLE {fullTableName} ADD CONSTRAINT "
                + $"PK_{normalTableName} PRIMARY KEY CLUSTERED (LogID) ON [PRIMARY]", _conn)
            {
                CommandType = CommandType.Text
            };
            sqlCommand.ExecuteNonQuery();
        }

        /// <summary>
        /// The connection to be used
        /// </summary>
        /// <param name="connectionString"></param>
        public override void OpenConnection(string connectionString)
        {
            //Only setup the connection once
            if (_conn == null)
            {
                // Creates the connection only when none exists yet; later calls just reopen a
                // connection that has closed, and ignore the string.
                _conn = new SqlConnection(connectionString);
                _conn.Open();
            }
            //Or the state changed
            else if (_conn.State == ConnectionState.Closed)
            {
                _conn.Open();
            }
        }

    #endregion

        /// <summary>
        /// Called by the base ClearLog after the connection is opened and the table is set up.
        /// TRUNCATE removes every row and resets the LogID identity to its seed, so ids start again
        /// at 1.
        /// </summary>
        public override void ClearTable(string tableName)
        {
            const string query = "Truncate Table {0}";
            var sqlCommand = new SqlCommand(string.Format(query, tableName), _conn)
            {
                CommandType = CommandType.Text
            };
            sqlCommand.ExecuteNonQuery();
        }


    }
}

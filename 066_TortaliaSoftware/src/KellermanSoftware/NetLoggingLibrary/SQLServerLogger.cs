/*
 * Writes log entries into a SQL Server table through a stored procedure named after the table plus
 * "_INSERT", and can create that table and procedure on demand. One connection is kept in a
 * ConnectionHolder, created and opened lazily, and reused by every method. LogEvent and
 * ClearDBTable first call EnsureDBExists, which checks the table before the procedure. Public
 * methods return false instead of throwing and keep the caught exception for LogException.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.IO;

namespace KellermanSoftware.NetLoggingLibrary
{
    internal sealed class SQLServerLogger : DBLogger
    {
        /// <summary>
        /// Holds the most recently caught exception; a later success does not reset it, so it may
        /// describe an earlier failure.
        /// </summary>
        private Exception m_logException = null;
        private BaseFileLogger.ConnectionHolder m_connection = new BaseFileLogger.ConnectionHolder();

        public SQLServerLogger() {}

        public override Exception LogException()
        {
            return m_logException;
        }

        /// <summary>
        /// The connection object is built only on the first call, so a different connectionString
        /// passed later is ignored while this holder keeps its connection.
        /// </summary>
        public override void OpenConnection(string connectionString)
        {
            if (m_connection.Connection == null)
                m_connection.Connection = new SqlConnection(connectionString);

            // Only a Closed connection is opened; an already open one is reused as is.
            if (m_connection.Connection.State == ConnectionState.Closed)
                m_connection.Connection.Open();
        }

        /// <summary>
        /// Closes without discarding the SqlConnection, so the next OpenConnection reopens the same
        /// object.
        /// </summary>
        public override void CloseConnection()
        {
            if (m_connection.Connection != null)
                if (m_connection.Connection.State == ConnectionState.Open)
                    m_connection.Connection.Close();
        }

        /// <summary>
        /// Returns true only when the insert procedure ran; any exception, including a failed table
        /// or procedure check, is stored and gives false.
        /// </summary>
        public override bool LogEvent(LogEntry entry, string connectionString, string tableName, string logLevel, int maxEntries)
        {
            try
            {
                if (!EnsureDBExists(connectionString, tableName))
                    return false;

                OpenConnection(connectionString);
                // The procedure name must match the one CheckDBProcedure creates, e.g. table
                // "AppLog" calls "AppLog_INSERT".
                var cmd = new SqlCommand(string.Concat(tableName, "_INSERT"), m_connection.Connection);
                cmd.CommandType = CommandType.StoredProcedure;

                cmd.Parameters.Add("@Message", SqlDbType.Text).Value = entry.Message;
                cmd.Parameters.Add("@AdditionalData", SqlDbType.Text).Value = entry.AdditionalData;
                // The generated procedure stores getdate() in ServerTime rather than this
                // parameter, so the row gets the server's clock time.
                cmd.Parameters.Add("@ServerTime", SqlDbType.DateTime).Value = entry.LogTime;
                cmd.Parameters.Add("@ElapsedTime", SqlDbType.Float).Value = entry.ElapsedTime;
                cmd.Parameters.Add("@LogLevel", SqlDbType.VarChar, 50).Value = logLevel;
                cmd.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = entry.UserName;
                // The procedure trims the table back to this many rows after inserting; e.g. with
                // 1000 and 1000 existing rows, the insert makes 1001 and the oldest ServerLogID is
                // deleted. With 0, every row is deleted, including the new one.
                cmd.Parameters.Add("@MaxEntries", SqlDbType.Int).Value = maxEntries;
                cmd.Parameters.Add("@ProcessName", SqlDbType.VarChar, 100).Value = entry.ProcessName;
                // The ClassName column receives the calling method from the entry.
                cmd.Parameters.Add("@ClassName", SqlDbType.VarChar, 255).Value = entry.CallingMethod;
                cmd.Parameters.Add("@MachineName", SqlDbType.VarChar, 100).Value = entry.MachineName;

                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                m_logException = ex;
                return false;
            }
        }

        /// <summary>
        /// With CreateSprocsAndTables off, the database is assumed ready and no query is run.
        /// </summary>
        public override bool EnsureDBExists(string connectionString, string tableName)
        {
            if (!CreateSprocsAndTables) //skip check
                return true;

            try
            {
                OpenConnection(connectionString);

                //If the table doesn't exist, create it
                if (!CheckDBTable(m_connection.Connection, tableName))
                    return false;

                //If the procedure doesn't exist, create it
                if (!CheckDBProcedure(m_connection.Connection, tableName))
                    return false;

                //No exceptions thrown
                return true;
            }
            catch (Exception ex)
            {
                m_logException = ex as Exception;
                return false;
            }
        }

        /// <summary>
        /// TRUNCATE removes every row at once and restarts the IDENTITY numbering of ServerLogID at
        /// its seed.
        /// </summary>
        public override bool ClearDBTable(string connectionString, string tableName)
        {
            try
            {
                OpenConnection(connectionString);
                if (!EnsureDBExists(connectionString, tableName))
                    return false;

                var cmd = new SqlCommand(string.Concat("TRUNCATE TABLE dbo.", QuoteName(tableName)), m_connection.Connection);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();
                return true;
            }
            catch (Exception ex)
            {
                m_logException = ex as Exception;
                return false;
            }
        }

        /// <summary>
        /// Looks up the name in sysobjects without filtering on object type, so any object already
        /// called tableName_INSERT counts as present and nothing is created.
        /// </summary>
        private bool CheckDBProcedure(SqlConnection con, string tableName)
        {
            try
            {
                var cmd = new SqlCommand("select * from sysobjects where name = @Name", con);
                cmd.CommandType = CommandType.Text;
                // The raw name is passed as a parameter here, while the CREATE below uses the
                // bracket-quoted form of the same name.
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 128).Value = tableName + "_INSERT";
                var myAdapter = new SqlDataAdapter(cmd);

                var myDataSet = new DataSet();
                myAdapter.Fill(myDataSet);

                if (myDataSet.Tables.Count > 0)
                {
                    if (myDataSet.Tables[0].Rows.Count > 0)
                    {
                        return true;
                    }
                }

                // The procedure text must declare every parameter LogEvent adds, with matching
                // names, or ExecuteNonQuery there fails.
                var sql = "CREATE PROCEDURE " + QuoteName(tableName + "_INSERT");
                sql = sql + " @ClassName   VARCHAR(255),";
                sql = sql + " @Message          TEXT,";
                sql = sql + " @AdditionalData     TEXT,";
                sql = sql + " @ElapsedTime      FLOAT,";
                sql = sql + " @LogLevel         VARCHAR(50),";
                sql = sql + " @UserName         VARCHAR(100),";
                sql = sql + " @ProcessName      VARCHAR(100),";
                sql = sql + " @ServerTime         DATETIME,";
                sql = sql + " @MachineName      VARCHAR(100),";
                sql = sql + " @MaxEntries      INT ";
                sql = sql + " AS ";
                sql = sql + " SET ANSI_WARNINGS ON ";
                sql = sql + " DECLARE @RecordCount INT ";
                sql = sql + " DECLARE @CurrentIndex INT ";
                sql = sql + " DECLARE @Id INT ";
                sql = sql + " DECLARE @RemainingRecords INT ";

                sql = sql + " INSERT INTO dbo." + QuoteName(tableName);
                sql = sql + "([ServerTime],[Message],[AdditionalData],[ClassName],";
                sql = sql + "[ElapsedTime],[LogLevel],[UserName],[ProcessName],[MachineName]";
                sql = sql + ") values (getdate(),@Message,@AdditionalData,@ClassName,";
                sql = sql + "@ElapsedTime,@LogLevel,@UserName,@ProcessName,@MachineName)";

                sql = sql + " set @RecordCount = (select count(*) from dbo.";
                sql = sql + QuoteName(tableName);
                sql = sql + ")";

                sql = sql + " set @ServerTime = getdate()";

                // Deletes one row per pass, always the smallest ServerLogID, and recounts after
                // each delete until the count is no longer above @MaxEntries.
                sql = sql + " WHILE @RecordCount > @MaxEntries";
                sql = sql + " BEGIN";
                sql = sql + " set @ID = (select top 1 ServerLogID from " + QuoteName(tableName) + " order by ServerLogID)";
                sql = sql + " DELETE FROM dbo." + QuoteName(tableName) + "";
                sql = sql + " WHERE ServerLogID = @ID";
                sql = sql + " set @RecordCount = (select count(*) from dbo." + QuoteName(tableName) + ")";
                sql = sql + " END";

                sql = sql + " RETURN";

                cmd = new SqlCommand(sql, con);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();

                //No exceptions thrown
                return true;
            }
            catch (SqlException ex)
            {
                m_logException = ex as SqlException;
                return false;
            }
        }

        /// <summary>
        /// Same sysobjects name lookup as CheckDBProcedure; if nothing by that name exists, creates
        /// the table and then its primary key.
        /// </summary>
        private bool CheckDBTable(SqlConnection con, string tableName)
        {
            try
            {
                var cmd = new SqlCommand("select * from sysobjects where name = @Name", con);
                cmd.CommandType = CommandType.Text;
                cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 128).Value = tableName;
                var myAdapter = new SqlDataAdapter(cmd);

                var myDataSet = new DataSet();
                myAdapter.Fill(myDataSet);

                if (myDataSet.Tables.Count > 0)
                {
                    if (myDataSet.Tables[0].Rows.Count > 0)
                    {
                        return true;
                    }
                }

                var sql = "CREATE TABLE " + QuoteName(tableName) + "(";
                // ServerLogID is the only column filled automatically; the insert procedure never
                // writes StackTrace, ExceptionMessage or ExceptionType, so those stay NULL for
                // rows it adds.
                sql = sql + " [ServerLogID] [INT] IDENTITY (1,1) NOT NULL ,";
                sql = sql + "[StackTrace] [TEXT] COLLATE SQL_Latin1_General_CP1_CI_AS NULL ,";
                sql = sql + "[Message] [TEXT] COLLATE SQL_Latin1_General_CP1_CI_AS NULL , ";
                sql = sql + "[AdditionalData] [TEXT] COLLATE SQL_Latin1_General_CP1_CI_AS NULL ,";
                sql = sql + "[ServerTime] [DATETIME]  ,";
                sql = sql + "[ClassName] [VARCHAR] (255) COLLATE SQL_Latin1_General_CP1_CI_AS NULL ,";
                sql = sql + "[ElapsedTime] [FLOAT]  NULL ,";
                sql = sql + "[ExceptionMessage] [TEXT] COLLATE SQL_Latin1_General_CP1_CI_AS NULL , ";
                sql = sql + "[ExceptionType] [VARCHAR] (1024) COLLATE SQL_Latin1_General_CP1_CI_AS NULL ,";
                sql = sql + "[LogLevel] [varchar] (50)  NULL, ";
                sql = sql + "[UserName] [varchar] (100)  NULL,  ";
                sql = sql + "[ProcessName] [varchar] (100)  NULL, ";
                sql = sql + "[MachineName] [varchar] (100)  NULL ";
                // TEXTIMAGE_ON places the TEXT column data in the PRIMARY filegroup along with the
                // rows.
                sql = sql + " ) ON [PRIMARY] TEXTIMAGE_ON [PRIMARY] ";

                cmd = new SqlCommand(sql, con);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();

                // The constraint name is quoted after "PK_" is prefixed, e.g. table "AppLog" gets
                // [PK_AppLog] clustered on ServerLogID.
                sql = "ALTER TABLE dbo." + QuoteName(tableName) + " WITH NOCHECK ADD CONSTRAINT " + QuoteName("PK_" + tableName) + " PRIMARY KEY CLUSTERED ([ServerLogID]) ON [PRIMARY]";

                cmd = new SqlCommand(sql, con);
                cmd.CommandType = CommandType.Text;
                cmd.ExecuteNonQuery();

                //No exceptions thrown
                return true;
            }
            catch (SqlException ex)
            {
                m_logException = ex as SqlException;
                return false;
            }
        }

        /// <summary>
        /// Wraps a name in brackets and doubles any closing bracket so it reads as one identifier:
        /// "Log]x" becomes "[Log]]x]", and null becomes "[]".
        /// </summary>
        private static string QuoteName(string name)
        {
            return "[" + (name ?? string.Empty).Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Plain mutable holder with no behaviour of its own; callers set and read its fields
        /// directly.
        /// </summary>
        internal sealed class ReadState
        {
            internal StreamReader Reader;
            internal LogEntry Entry;
            internal char[] Buffer;
            internal int Position;
            internal bool IsDone;
            internal string Line;

            internal ReadState() {}
        }
    }
}

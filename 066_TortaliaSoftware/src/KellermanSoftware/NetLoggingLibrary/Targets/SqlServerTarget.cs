/*
 * Sends log entries to a SQL Server table by calling an insert stored procedure, and can check for
 * and create that table and procedure. OpenConnection must run first, because every command uses
 * the one shared SqlConnection. InsertLogRecord runs the procedure and then reads @@IDENTITY on
 * the same connection to record the new row's id on the entry. CreateTable, CreateStoredProcedure
 * and InsertLogRecord must agree on the column list and on UseDateTimeOffset, since the
 * procedure's parameter names and the LogDate type have to match on all three.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Sql Server Logging
/// </summary>
[Serializable]
public class SqlServerTarget : BaseDatabaseTarget, IAutoSetupTable, IAutoSetupStoredProcedure, IIdentity
{
    /// <summary>
    /// The single connection that every command in this class runs on. The identity lookup depends
    /// on it being the same session as the insert.
    /// </summary>
    private SqlConnection? _conn;

    public string? StoredProcedureName { get; set; }

    public SqlServerTarget():base()
    {
        Name = "SqlServerTarget";          
        AutoCreateStoredProcedure = true;
        AutoCreateTable = true;

        // The TableName property is overridden, so this reads the base value. The setter below
        // keeps the procedure name in step with any later table name.
        StoredProcedureName = "spinsert_" + TableName;
    }

    [XmlIgnore]
    public override IDbConnection? Connection
    {
        get => _conn;
        // The cast throws InvalidCastException if any connection other than a SqlConnection is
        // assigned.
        set => _conn = (SqlConnection?)value;
    }

    /// <summary>
    /// The name of the table where log entries should be stored
    /// </summary>
    public override string TableName
    {
        get => base.TableName;
        set
        {
            base.TableName = value;
            // Renaming the table also renames the procedure. For a table named Log, the procedure
            // becomes spinsert_Log.
            StoredProcedureName = "spinsert_" + TableName;
        }
    }

    public bool AutoCreateStoredProcedure { get; set; }

    public bool AutoCreateTable { get; set; }

    /// <summary>
    /// When true, LogDate is datetimeoffset in the table, the procedure and the insert parameter;
    /// otherwise it is datetime in all three.
    /// </summary>
    public bool UseDateTimeOffset { get; set; }

    public override void OpenConnection(string connectionString)
    {
        // The connection is created only on the first call, so any later connectionString is
        // ignored. After that, only a Closed connection is reopened.
        if (_conn == null)
        {
            _conn = new SqlConnection(connectionString);
            _conn.Open();
        }
        else
        {
            if (_conn.State == ConnectionState.Closed)
                _conn.Open();
        }
    }

    /// <summary>
    /// Abstract method of BaseDatabaseTarget
    /// </summary>
    /// <param name="entry"></param>
    public override void InsertLogRecord(LogEntry entry)
    {
        // The procedure is called by name, and SqlClient binds stored-procedure parameters by
        // name. Each name below must therefore match one declared in CreateStoredProcedure, while
        // their order does not matter.
        var command = new SqlCommand(StoredProcedureName, _conn)
        {
            CommandType = CommandType.StoredProcedure
        };


        command.Parameters.Add("@Message", SqlDbType.Text).Value = entry.Message;
        command.Parameters.Add("@Additional", SqlDbType.Text).Value = entry.AdditionalData;

        if (UseDateTimeOffset)
        {
            command.Parameters.Add("@LogDate", SqlDbType.DateTimeOffset).Value = entry.LogDate;
        }
        else
        {
            command.Parameters.Add("@LogDate", SqlDbType.DateTime).Value = entry.LogDate;
        }

        command.Parameters.Add("@ElapsedMilliseconds", SqlDbType.Float).Value = entry.ElapsedMilliseconds;
        command.Parameters.Add("@LogLevel", SqlDbType.VarChar, 50).Value = entry.Level;
        command.Parameters.Add("@UserName", SqlDbType.VarChar, 100).Value = entry.UserName;
        // When this value is above zero, the procedure first deletes older rows, so the table
        // keeps about this many entries.
        command.Parameters.Add("@MaxEntries", SqlDbType.Int).Value = MaxEntries;
        command.Parameters.Add("@ProcessName", SqlDbType.VarChar, 100).Value = entry.ProcessName;
        command.Parameters.Add("@CallingMethod", SqlDbType.VarChar, 255).Value = entry.CallingMethod;
        command.Parameters.Add("@MachineName", SqlDbType.VarChar, 100).Value = entry.MachineName;
        command.Parameters.Add("@LineNumber", SqlDbType.VarChar, 100).Value = entry.LineNumber;

        command.ExecuteNonQuery();
        // GetIdentity ignores the table name and reads @@IDENTITY from this session, which holds
        // the LogID produced by the insert that just ran.
        var length = GetIdentity(TableName);
        // DBNull comes back when the session has produced no identity value. In that case
        // LoggingId is left unchanged.
        if (length != DBNull.Value)
            entry.TargetResponse.LoggingId = Convert.ToInt64(length);
    }

    /// <summary>
    /// Does the table exist?
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public bool TableExists(string tableName)
    {
        var cmd = new SqlCommand("SELECT 1 FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_TYPE='BASE TABLE' AND (TABLE_NAME=@TableName OR TABLE_SCHEMA + '.' + TABLE_NAME=@TableName)", _conn)
        {
            CommandType = CommandType.Text
        };
        // A name with a schema prefix such as "audit.Log" is compared with TABLE_SCHEMA.TABLE_NAME.
        // A null name is sent as DBNull, which matches no row, so the result is false.
        cmd.Parameters.Add("@TableName", SqlDbType.NVarChar, 128).Value = (object?)tableName ?? DBNull.Value;
        // ExecuteScalar returns null when no row matches, so both null and DBNull mean the table
        // is absent.
        var value = cmd.ExecuteScalar();
        if (value == null || value == DBNull.Value)
            return false;
        return true;
    }

    /// <summary>
    /// Create the table for inserting log entries
    /// </summary>
    /// <param name="tableName"></param>
    public void CreateTable(string tableName)
    {
        string? fullTableName = null;
        string? shortTableName = null;

        // The name is split on dots and only the first two parts are used. "audit.Log" becomes
        // [audit].[Log] with key PK_Log, and "Log" becomes [dbo].[Log].
        if (tableName.Contains("."))
        {
            string[] tableParts = tableName.Split('.');
            fullTableName = string.Format("[{0}].[{1}]", tableParts[0], tableParts[1]);
            shortTableName = tableParts[1];
        }
        else
        {
            fullTableName = "[dbo].[" + tableName + "]";
            shortTableName = tableName;
        }

        // Column types and widths match the parameters declared in CreateStoredProcedure and those
        // sent by InsertLogRecord. LogID is the identity that the rolling delete and @@IDENTITY
        // rely on.
        var sql = "CREATE TABLE " + fullTableName + " ([LogID] [int] IDENTITY (1, 1) NOT NULL ," +
                     "\t[LogDate] [datetime] NOT NULL , [Message] [text] NOT NULL," +
                     "\t[Additional] [text] NULL, " +
                     "\t[ElapsedMilliseconds] [float] NOT NULL ," +
                     "\t[LogLevel] [varchar] (50) NOT NULL , [MachineName] [varchar] (100) NOT NULL," +
                     "\t[UserName] [varchar] (100) NOT NULL ," +
                     "\t[ProcessName] [varchar] (100) NOT NULL ," +
                     "[CallingMethod] [varchar] (255) NULL ," +
                     "[LineNumber] [varchar] (100) NOT NULL )";

        // The token [datetime] appears only in the LogDate column, so only that column becomes
        // datetimeoffset.
        if (UseDateTimeOffset)
            sql = sql.Replace("[datetime]", "[datetimeoffset]");

        //Create the table
        SqlCommand cmd = new SqlCommand(sql, _conn)
        {
            CommandType = CommandType.Text
        };
        cmd.ExecuteNonQuery();

        //Create the primary key
        string sqlPrimaryKey = "ALTER TABLE " + fullTableName + " ADD CONSTRAINT PK_" +  shortTableName +" PRIMARY KEY CLUSTERED (LogID) ON [PRIMARY]";
        
        SqlCommand cmdPrimary = new SqlCommand(sqlPrimaryKey, _conn)
        {
            CommandType = CommandType.Text
        };

        cmdPrimary.ExecuteNonQuery();

    }

    /// <summary>
    /// Does a stored procedure exist?
    /// </summary>
    /// <param name="storedProcedureName"></param>
    /// <returns></returns>
    public bool StoredProcedureExists(string storedProcedureName)
    {
        // Only the bare name is compared, because sysobjects.name holds no schema. A
        // schema-qualified name therefore returns false.
        SqlCommand cmd = new SqlCommand("SELECT name FROM sysobjects WHERE xtype = 'P' AND name = @StoredProcedureName", _conn)
        {
            CommandType = CommandType.Text
        };
        cmd.Parameters.Add("@StoredProcedureName", SqlDbType.NVarChar, 128).Value = (object?)storedProcedureName ?? DBNull.Value;

        var value = cmd.ExecuteScalar();
        if (value == null || value == DBNull.Value)
            return false;
        return true;
    }

    /// <summary>
    /// Creates an insert stored procedure
    /// </summary>
    /// <param name="storedProcedureName"></param>
    /// <param name="tableName"></param>
    public void CreateStoredProcedure(string storedProcedureName, string tableName)
    {
        // The drop and the create are sent as separate commands because SQL Server requires CREATE
        // PROCEDURE to be the first statement in its batch.
        var sqlDrop = "IF EXISTS (SELECT * FROM sys.objects WHERE object_id = OBJECT_ID(N'" + storedProcedureName + "') AND type in (N'P', N'PC')) \r\n";
        sqlDrop += "\tDROP PROCEDURE " + storedProcedureName;

        string sql = "CREATE PROCEDURE " + storedProcedureName + "\r\n";


        if (UseDateTimeOffset)
            sql += "\t@LogDate datetimeoffset,\r\n";
        else
            sql += "\t@LogDate datetime,\r\n";


        sql += "\t@Message text,\r\n";
        sql += "\t@Additional text,\r\n";
        sql += "\t@ElapsedMilliseconds float,\r\n";
        sql += "\t@LogLevel varchar(50),\r\n";
        sql += "\t@MachineName varchar(100),\r\n";
        sql += "\t@UserName varchar(100),\r\n";
        sql += "\t@ProcessName varchar(100),\r\n";
        sql += "\t@CallingMethod varchar(255),\r\n";
        sql += "\t@LineNumber varchar(100),\r\n";
        // Defaulting to 0 lets the procedure be called without @MaxEntries. A value of zero skips
        // the delete step.
        sql += "\t@MaxEntries int=0\r\n";
        sql += "AS\r\n";
        //Roll entries
        sql += "\tdelete from " + tableName + " where LogID <= (select max(LogID) from " + tableName + ") - @MaxEntries + 1 and @MaxEntries > 0" + "\r\n";
        sql += "\tinsert into " + tableName + "(LogDate,Message,Additional,ElapsedMilliseconds,LogLevel,MachineName,UserName,ProcessName,CallingMethod,LineNumber)\r\n";
        sql += "\tvalues(@LogDate,@Message,@Additional,@ElapsedMilliseconds,@LogLevel,@MachineName,@UserName,@ProcessName,@CallingMethod,@LineNumber)";

        //Drop existing proc
        SqlCommand cmdDrop = new SqlCommand(sqlDrop, _conn)
        {
            CommandType = CommandType.Text
        };
        cmdDrop.ExecuteNonQuery();

        //Add new procedure
        SqlCommand cmd = new SqlCommand(sql, _conn)
        {
            CommandType = CommandType.Text
        };
        cmd.ExecuteNonQuery();
    }

    /// <summary>
    /// Clears the logging table
    /// </summary>
    /// <param name="tableName"></param>
    public override void ClearTable(string tableName)
    {
        // TRUNCATE removes every row and resets the identity seed, so the next LogID starts at 1
        // again.
        SqlCommand cmd = new SqlCommand("Truncate Table " + tableName, _conn)
        {
            CommandType = CommandType.Text
        };

        cmd.ExecuteNonQuery();
    }
    /// <summary>
    /// SQL command to return the identity
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public string GetIdentitySql(string tableName)
    {
        // The same text is returned whatever table name is passed. @@IDENTITY is the last identity
        // value produced in the session.
        return "SELECT @@IDENTITY";
    }

    /// <summary>
    /// Returns the identity
    /// </summary>
    /// <param name="tableName"></param>
    /// <returns></returns>
    public object? GetIdentity(string tableName)
    {
        var cmd = new SqlCommand(GetIdentitySql(tableName), _conn)
        {
            CommandType = CommandType.Text
        };
        return cmd.ExecuteScalar();
    
    }
    
}

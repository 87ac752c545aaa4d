/*
 * Writes log entries to a Sybase table over ODBC using a single shared OdbcConnection, which
 * OpenConnection must create before any other call. InsertLogRecord runs a plain insert with
 * positional parameters. RollMaxEntries is a separate call that trims old rows by LogID when
 * MaxEntries is positive, and ClearTable deletes every row.
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets;

/// <summary>
/// Sybase ODBC Logging
/// </summary>
[Serializable]
public class SybaseOdbcTarget : BaseDatabaseTarget, IDatabaseRolling
{
    private OdbcConnection? _conn;
    private bool fAuthorityAcquired;

    public string ParameterCharacter { get; set; }

    [XmlIgnore]
    public override IDbConnection? Connection
    {
        get => _conn;
        // The cast throws InvalidCastException if any connection other than an OdbcConnection is
        // assigned.
        set => _conn = (OdbcConnection?)value;
    }

    public SybaseOdbcTarget() : base()
    {
        Name = "SybaseOdbcTarget";
        ParameterCharacter = string.Empty;
    }

    public override void ClearTable(string tableName)
    {
        // The table name is appended directly to the SQL text. A plain delete is used, which
        // removes all rows one by one.
        OdbcCommand command = new OdbcCommand("delete from " + tableName, _conn);
        command.CommandType = CommandType.Text;
        command.ExecuteNonQuery();
    }

    public override void InsertLogRecord(LogEntry entry)
    {
        var command = _conn.CreateCommand();
        var text = "insert into " + TableName + " (Message, Additional, ElapsedMilliseconds, LogLevel, MachineName, UserName, ProcessName, CallingMethod, LineNumber, LogDate) ";
        // ODBC binds ? placeholders by position, so the parameters below must be added in exactly
        // the order of the column list.
        text += "values(?, ?, ?, ?, ?, ?, ?, ?, ?, ?)";
        command.CommandText = text;
        // Each parameter is added and then set through its index. Indexes 0 to 9 line up with
        // Message through LogDate in the column list.
        var odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[0].Value = entry.Message;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[1].Value = entry.AdditionalData;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.Double
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[2].Value = entry.ElapsedMilliseconds;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[3].Value = entry.Level;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[4].Value = entry.MachineName;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[5].Value = entry.UserName;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[6].Value = entry.ProcessName;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[7].Value = entry.CallingMethod;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.String
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[8].Value = entry.LineNumber;

        odbcParameter = new OdbcParameter
        {
            DbType = DbType.DateTime
        };
        command.Parameters.Add(odbcParameter);
        command.Parameters[9].Value = entry.LogDate;
        command.ExecuteNonQuery();
    }

    public override void OpenConnection(string connectionString)
    {
        // The connection is created only on the first call, so any later connectionString is
        // ignored. After that, only a Closed connection is reopened.
        if (_conn == null)
        {
            _conn = new OdbcConnection(connectionString);
            _conn.Open();
        }
        else
        {
            if (_conn.State == ConnectionState.Closed)
                _conn.Open();
        }
    }

    public void RollMaxEntries()
    {
        // When MaxEntries is zero or negative, nothing is deleted.
        if (MaxEntries > 0)
        {
            // The cutoff is max(LogID) minus (MaxEntries + 1). With a max of 100 and MaxEntries of
            // 10, rows 89 and below are deleted, leaving 90 through 100.
            var command = new OdbcCommand("delete from " + TableName + " where LogId <= (select max(LogID) from " + TableName + ") - " + (MaxEntries + 1), _conn)
            {
                CommandType = CommandType.Text
            };

            command.ExecuteNonQuery();
        }
    }
}

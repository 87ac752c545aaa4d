using System;
using System.Web;
using System.Data;
using System.Data.Odbc;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// MySQL logger using the OdbcConnection
    /// </summary>
    internal sealed class MySQLLogger : DBLogger
    {
        /// <summary>
        /// Holds only the most recent failure: each caught exception overwrites it, and a later
        /// success does not clear it.
        /// </summary>
        private Exception m_logException;
        private OdbcConnection m_conn;

        /// <summary>
        /// One last shot at fetching the exception information after a network outage
        /// </summary>
        /// <returns></returns>
        public override Exception LogException()
        {
            return m_logException;
        }

        /// <summary>
        /// Open the connection
        /// </summary>
        /// <param name="connectionString">Connection to use</param>
        public override void OpenConnection(string connectionString)
        {
            // The connection string is used only when the connection is first created; later calls
            // reuse the existing connection even if a different string is passed.
            if (m_conn == null)
            {
                m_conn = new OdbcConnection(connectionString);
                m_conn.Open();
                return;
            }

            //If they forgot to close the connection
            if (m_conn.State != System.Data.ConnectionState.Closed)
                return;

            // Reopens with the connection string given on first creation.
            m_conn.Open();
        }

        /// <summary>
        /// Close the connection only if its in the open state
        /// </summary>
        public override void CloseConnection()
        {
            if (m_conn == null) return;

            if (m_conn.State == System.Data.ConnectionState.Open)
                m_conn.Close();
        }

        public override bool EnsureDBExists(string connectionString, string tableName)
        {
            // When creation is switched off, the database is assumed ready and no connection is
            // opened.
            if (!CreateSprocsAndTables)
                return true;

            try
            {
                OpenConnection(connectionString);
                // The table is checked first so that the procedures are created after it.
                if (!CheckDBTable(m_conn, tableName))
                    return false;

                if (!CheckDBProcedure(m_conn, tableName))
                    return false;

                return true;
            }
            catch (Exception e)
            {
                m_logException = e;
                return false;
            }

        }

        /// <summary>
        /// Clear the specified DB table
        /// </summary>
        /// <param name="connectionString">Connection to use</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>True if successful</returns>
        public override bool ClearDBTable(string connectionString, string tableName)
        {
            try
            {
                OpenConnection(connectionString);
                // May create the table and procedures before deleting, so clearing a missing table
                // creates it empty.
                if (!EnsureDBExists(connectionString, tableName)) return false;
                OdbcCommand cmd = new OdbcCommand("DELETE FROM " + tableName, m_conn);
                cmd.CommandType = System.Data.CommandType.Text;
                int rows = cmd.ExecuteNonQuery();

                return true;
            }
            catch (Exception e)
            {
                m_logException = e;
                return false;
            }
        }

        /// <summary>
        /// Check if the DB Procedure is valid
        /// If not delete and recreate it
        /// </summary>
        /// <param name="con">Db connection</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>True if table is OK</returns>
        private bool CheckDBProcedure(OdbcConnection con, string tableName)
        {
            try
            {
                // ODBC binds parameters by position, so the order of the two AddWithValue calls
                // must match the two placeholders; the names are ignored.
                OdbcCommand cmd = new OdbcCommand("select specific_name from INFORMATION_SCHEMA.ROUTINES where routine_schema=? and routine_name =?;", con);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("@schema", ExtractDatabaseName(con.ConnectionString));
                cmd.Parameters.AddWithValue("@routine", tableName + "_add");
                OdbcDataAdapter adapter = new OdbcDataAdapter(cmd);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);

                if (dataset.Tables.Count <= 0)
                    return false;

                // An existing procedure is always dropped and recreated, so its body follows the
                // current resource script.
                if (dataset.Tables[0].Rows.Count > 0)
                {
                    cmd = new OdbcCommand("DROP PROCEDURE " + tableName + "_add;", con);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }

                string createScript = Properties.Resources.MySQLAddSproc;
                // Replace substitutes every occurrence of each placeholder in the script.
                createScript = createScript.Replace("@Table", tableName);
                createScript = createScript.Replace("@LogLevel", logLevel.Trace.ToString());

                cmd = new OdbcCommand(createScript, con);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();

                createScript = Properties.Resources.MySQLSelectSproc;
                createScript = createScript.Replace("@Table", tableName);
                createScript = createScript.Replace("@LogLevel", logLevel.Trace.ToString());

                cmd = new OdbcCommand(createScript, con);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.ExecuteNonQuery();

                return true;

            }
            catch (OdbcException e)
            {
                m_logException = e;
                return false;
            }
        }

        /// <summary>
        /// Check if the DB table is configured correctly
        /// and re-create it if not
        /// </summary>
        /// <param name="con">Db connection</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>True if table is OK</returns>
        private bool CheckDBTable(OdbcConnection con, string tableName)
        {
            try
            {

                OdbcCommand cmd = new OdbcCommand("select table_name from INFORMATION_SCHEMA.TABLES where table_schema=? and table_name = ?;", con);
                cmd.CommandType = System.Data.CommandType.Text;
                cmd.Parameters.AddWithValue("@schema", ExtractDatabaseName(con.ConnectionString));
                cmd.Parameters.AddWithValue("@table", tableName);
                OdbcDataAdapter adapter = new OdbcDataAdapter(cmd);
                DataSet dataset = new DataSet();
                adapter.Fill(dataset);

                if (dataset.Tables.Count <= 0)
                    return false;

                // Only the table's presence is checked; an existing table is kept as is, whatever
                // its columns.
                if (dataset.Tables[0].Rows.Count == 0)
                {
                    cmd = new OdbcCommand("CREATE TABLE " + tableName + " (" + Properties.Resources.MySQLTableColumns + ");", con);
                    cmd.CommandType = System.Data.CommandType.Text;
                    cmd.ExecuteNonQuery();
                }

                return true;

            }
            catch (OdbcException e)
            {
                m_logException = e;
                return false;
            }
        }

        /// <summary>
        /// Extract the database name from the connections string
        /// </summary>
        /// <param name="connectionString">Connection string to parse</param>
        /// <returns>Database name</returns>
        private string ExtractDatabaseName(string connectionString)
        {
            //The connection string includes Database=LogDB;
            //The .NET connection can discern the database name through the connection class
            //The odbc connection cannot so we need to parse the string attribute out of the connection

            string databaseName;

            // The key is matched case-insensitively, but the value keeps its original case. For
            // "Driver=x;DATABASE=LogDB;Uid=u" this returns "LogDB".
            if (connectionString.ToLower().IndexOf("database=") >= 0)
            {
                databaseName = connectionString.Substring(connectionString.ToLower().IndexOf("database="));
                int end = databaseName.IndexOf(";");
                // With no following semicolon, the value runs to the end of the string.
                if (end >= 0)
                    databaseName = databaseName.Substring(0, end);
                databaseName = databaseName.Substring(databaseName.IndexOf("=") + 1);
                return databaseName;
            }

            // Returned when the string has no database key.
            return string.Empty;
        }
    }
}

using System;
using System.Data.OleDb;
using System.Text.RegularExpressions;
using KellermanSoftware.Common;

namespace KellermanSoftware.NetLoggingLibrary
{
    /// <summary>
    /// Logs data to an Oracle database
    /// </summary>
    internal sealed class ORACLELogger : DBLogger
    {
        #region Fields

        private System.Exception m_logException;

        private OleDbConnection m_conn;

        #endregion

        #region Methods

        #region Overrides

        /// <summary>
        /// Returns an exception if it occurred on initialization
        /// </summary>
        /// <returns></returns>
        public override System.Exception LogException()
        {
            // Null until some failure has been recorded.
            return m_logException;
        }

        /// <summary>
        /// Open a connection
        /// </summary>
        /// <param name="connectionString">DB connection string</param>
        public override void OpenConnection(string connectionString)
        {
            // The connection is created once and reused, so a different connectionString on a
            // later call is ignored.
            if (m_conn == null)
            {
                m_conn = new System.Data.OleDb.OleDbConnection(connectionString);
            }
            // Only a Closed connection is opened; any other state is left as it is.
            if (m_conn.State == System.Data.ConnectionState.Closed)
            {
                m_conn.Open();
            }
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        public override void CloseConnection()
        {
            if (m_conn != null)
            {
                // m_conn is kept after closing, so a later OpenConnection reopens it with its
                // first connection string.
                if (m_conn.State == System.Data.ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
        }

        /// <summary>
        /// Ensures the database is set up
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="tableName">DB Table name</param>
        /// <returns></returns>
        public override bool EnsureDBExists(string connectionString, string tableName)
        {
            try
            {
                // With creation turned off, nothing is opened, checked or created, and the result
                // is true.
                if (this.CreateSprocsAndTables)
                {
                    if (!IsValidTableName(tableName))
                    {
                        return false;
                    }

                    OpenConnection(connectionString);

                    // Call our methods for appends. Each will create what is missing.
                    if (!this.CheckDBTable(m_conn, tableName))
                    {
                        return false;
                    }

                    // The table is ensured before the sequence and trigger.
                    if (!this.CheckDBProcedure(m_conn, tableName))
                    {
                        return false;
                    }
                }
                return true;
            }
            catch (System.Exception ex)
            {
                // m_logException is only ever overwritten, never cleared, so it keeps the last
                // failure even after later calls succeed.
                m_logException = ex;
                return false;
            }
        }

        /// <summary>
        /// Deletes all records in the table
        /// </summary>
        /// <param name="connectionString">Connection string</param>
        /// <param name="tableName">Table name</param>
        /// <returns>True if successful</returns>
        public override bool ClearDBTable(string connectionString, string tableName)
        {
            bool retVal;
            try
            {
                // This is the open the delete relies on, because EnsureDBExists opens nothing when
                // CreateSprocsAndTables is false.
                OpenConnection(connectionString);

                // EnsureDBExists validates the name only when CreateSprocsAndTables is set, so the
                // check is repeated before the name goes into the delete statement.
                if (!this.EnsureDBExists(connectionString, tableName) || !IsValidTableName(tableName))
                {
                    return false;
                }
                System.Data.IDbCommand com = new System.Data.OleDb.OleDbCommand("delete from " + tableName, m_conn);
                ((System.Data.OleDb.OleDbCommand)com).CommandType = System.Data.CommandType.Text;

                // The row count is 0 for an empty table, which still counts as success.
                retVal = com.ExecuteNonQuery() >= 0;
            }
            catch (System.Exception ex)
            {
                m_logException = ex;
                retVal = false;
            }
            return retVal;
        }

        #endregion

        /// <summary>
        /// Ensures a table exists in the database
        /// </summary>
        /// <param name="con">The connection object to pass</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>boolean</returns>
        private bool CheckDBTable(OleDbConnection con, string tableName)
        {
            try
            {
                OleDbCommand com = new OleDbCommand("select table_name from user_tables where table_name=?", con);
                com.Parameters.AddWithValue("table_name", tableName.ToUpper());

                com.CommandType = System.Data.CommandType.Text;

                OleDbDataAdapter adapter = new OleDbDataAdapter(com);
                System.Data.DataSet ds = new System.Data.DataSet();
                adapter.Fill(ds);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }

                //Create the table
                com = new OleDbCommand("" + tableName + "", con);

                com.CommandType = System.Data.CommandType.Text;
                com.ExecuteNonQuery();

                return true;
            }
            catch (OleDbException ex)
            {
                // Only OleDbException is caught here; other exceptions reach the catch in
                // EnsureDBExists.
                m_logException = ex;
                return false;
            }
        }

        /// <summary>
        /// Ensures the insert trigger exists in the database
        /// </summary>
        /// <param name="con">The connection object to pass</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>boolean</returns>
        private bool CheckDBProcedure(OleDbConnection con, string tableName)
        {
            try
            {
                // The sequence is ensured before the trigger is looked up or created.
                CheckSequence(con, tableName);

                // Oracle stores unquoted names in upper case, so the lookup compares against the
                // upper-cased name.
                OleDbCommand com = new OleDbCommand("select * from user_triggers where table_name=Upper('" + tableName.ToUpper() + "')", con);

                com.CommandType = System.Data.CommandType.Text;

                OleDbDataAdapter adapter = new OleDbDataAdapter(com);
                System.Data.DataSet ds = new System.Data.DataSet();
                adapter.Fill(ds);

                // Any returned row means a trigger already exists on the table, and nothing is
                // created.
                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }

                //Create the insert trigger
                string sql = "" + tableName.ToUpper() + "";
                sql = sql + "";
                sql = string.Concat(new string[] { sql, "", tableName, "", tableName, "" });
                sql = sql + "" + tableName.ToUpper() + "";
                sql = sql + "" + tableName.ToUpper() + "";
                sql = sql + "";

                com = new OleDbCommand(sql, con);

                com.CommandType = System.Data.CommandType.Text;
                com.ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                m_logException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Ensures the sequence for the table exists in the database
        /// </summary>
        /// <param name="con">The connection object to pass</param>
        /// <param name="tableName">Name of the table</param>
        /// <returns>boolean</returns>
        private bool CheckSequence(OleDbConnection con, string tableName)
        {
            try
            {
                // The sequence name is the upper-cased table name plus "_SEQ", e.g. "app_log"
                // gives "APP_LOG_SEQ".
                System.Data.IDbCommand com = new System.Data.OleDb.OleDbCommand("select sequence_name from USER_SEQUENCES where sequence_name='" + tableName.ToUpper() + "_SEQ'", con);

                ((System.Data.OleDb.OleDbCommand)com).CommandType = System.Data.CommandType.Text;

                OleDbDataAdapter adapter = new OleDbDataAdapter((System.Data.OleDb.OleDbCommand)com);
                System.Data.DataSet ds = new System.Data.DataSet();
                adapter.Fill(ds);

                if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
                {
                    return true;
                }

                //Create the sequence
                string sql = "CREATE SEQUENCE " + tableName.ToUpper() + "_SEQ START WITH 1 INCREMENT BY 1";
                com = new System.Data.OleDb.OleDbCommand(sql, con);

                ((System.Data.OleDb.OleDbCommand)com).CommandType = System.Data.CommandType.Text;

                ((System.Data.OleDb.OleDbCommand)com).ExecuteNonQuery();
            }
            catch (OleDbException ex)
            {
                m_logException = ex;
                return false;
            }
            return true;
        }

        /// <summary>
        /// Checks that the table name is a plain identifier that can be written into SQL
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <returns>True if the name is safe to use</returns>
        private static bool IsValidTableName(string tableName)
        {
            // The name is concatenated into SQL text, so it must start with a letter, then
            // letters, digits, _, $ or #, with at most one dot-qualified part. "LOGS.APP_LOG"
            // passes; "1LOG", "A.B.C", null and "" fail.
            return !string.IsNullOrEmpty(tableName)
                && Regex.IsMatch(tableName, @"^[A-Za-z][A-Za-z0-9_$#]*(\.[A-Za-z][A-Za-z0-9_$#]*)?$");
        }

        #endregion

    }
}

/*
 * Manages an OLE DB (Access) logging database. OpenConnection and CloseConnection handle a shared
 * connection kept in m_conn. EnsureDBExists and ClearDBTable each open and close their own
 * short-lived connection instead. Failures are not thrown to the caller: the exception is stored
 * in m_logException, false is returned, and LogException hands the stored exception back.
 * ClearDBTable first calls EnsureDBExists, which uses CheckDBTable to look the table up in the
 * schema and create it when absent.
 */
using System;
using System.Data;
using System.Data.OleDb;


namespace KellermanSoftware.NetLoggingLibrary
{


	internal sealed class MSAccessLogger : DBLogger
	{

        public override void OpenConnection(string connectionString)
        {
            // The first call creates and opens the connection. Later calls reuse it and reopen it
            // only when its state is Closed; any other state is left untouched.
            if (m_conn == null)
            {
                m_conn = new OleDbConnection(connectionString);
                m_conn.Open();
                return;
            }

            
            if (m_conn.State == ConnectionState.Closed)
            {
                m_conn.Open();
            }
           
        }

        public override void CloseConnection()
        {
            if (m_conn != null)
            {
                // m_conn is kept after closing, so a later OpenConnection reopens the same object
                // with its original connection string.
                if (m_conn.State == ConnectionState.Open)
                {
                    m_conn.Close();
                }
            }
        }

        public override Exception LogException()
        {
            // Returns whatever exception was last stored by a failing call, such as EnsureDBExists
            // or ClearDBTable.
            return m_logException;
        }

        public override bool EnsureDBExists(string connectionString, string tableName)
        {
			// With creation turned off, no check is made and the table is assumed to exist.
			if (CreateSprocsAndTables == false) return true;

            System.Data.IDbConnection con = null;

            try
            {
                con = new OleDbConnection(connectionString);
                con.Open();

                // False here means CheckDBTable recorded an OleDbException.
                if (!CheckDBTable((OleDbConnection)con, tableName))
                    return false;

                return true;
            }
            catch (Exception ex)
            {
                // Any failure, including a failed Open, becomes false with the exception kept for
                // LogException.
                m_logException = ex;
                return false;
            }
            finally
            {
                if (con is OleDbConnection)
                {
                    if (con.State == ConnectionState.Open)
                    {
                        ((OleDbConnection)con).Close();
                    }
                }
            }
        }

        /// <summary>
        /// This will actually delete the rows from a simple table
        /// </summary>
        public override bool ClearDBTable(string connectionString, string tableName)
        {
            OleDbConnection con = null;

            try
            {
                // This may create the missing table first, so clearing a table that does not yet
                // exist still succeeds.
                if (EnsureDBExists(connectionString, tableName) == false)
                {
                    return false;
                }

                con = new OleDbConnection(connectionString);
                con.Open();

                IDbCommand com = new OleDbCommand(String.Format(Resource.OLEDB_LOGDATABASE_STRINGS_TRUNCATE, tableName), con);
                com.CommandType = CommandType.Text;

                int rows = ((OleDbCommand)com).ExecuteNonQuery();

                // This is true whenever the delete ran, whatever number of rows it removed.
                return (rows >= 0);
            }
            catch (Exception ex)
            {
                m_logException = ex;
                return false;
            }
            finally
            {
                if (con is OleDbConnection)
                {
                    if (con.State == ConnectionState.Open)
                    {
                        con.Close();
                    }
                }
            }
        }

       
        private bool CheckDBTable(OleDbConnection con, string tableName)
        {
            try
            {
                object ta = new string[4];
                ((string[])ta)[2] = tableName;
                // The third restriction slot is the table name; the null slots match anything, so
                // any row returned means the table exists.
                DataTable dt = con.GetSchema(Resource.OLEDB_LOGDATABASE_STRINGS_TABLES, (string[])ta);

                if (dt.Rows.Count > 0)
                    return true;

                OleDbCommand cmd = new OleDbCommand(string.Format(Resource.OLEDB_LOGDATABASE_STRINGS_CREATE_TABLE, tableName, Resource.ConnectionString), con);
                cmd.CommandType = CommandType.Text;

                cmd.ExecuteNonQuery();

                return true;
            }
            catch (OleDbException ex)
            {
                // Only OleDbException is caught here. Other exceptions propagate to the catch in
                // EnsureDBExists.
                m_logException = ex;
                return false;
            }
        }
		
	}
}

/*
 * Wraps one lazily created SqlConnection to list non-system stored procedures and to fetch a
 * procedure's source. GetListOfSprocs opens and closes the connection itself.
 * GetStoredProcedureText uses the current connection as it is, so Open must be called before it.
 * Both methods rethrow any failure as a new Exception whose message names the command and includes
 * the original exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.SqlClient;
using TortaliaSoftware.Common;

namespace TortaliaSoftware.UnusedStoredProcedures
{
    public class SqlHelper : IDisposable
    {
        private SqlConnection _conn = null;
        private string _connectionString = string.Empty;

        public SqlHelper(string connectionString)
        {
            _connectionString = connectionString;
        }


        /// <summary>
        /// Gets the text of a stored procedure using sp_helptext
        /// </summary>
        /// <param name="name">Name of the stored procedure</param>
        /// <returns>Stored procedure text</returns>
        /// <remarks>Throws any underlying errors</remarks>
        public string GetStoredProcedureText(string name)
        {
            // This string is used only in the error message; the query passes the name as a
            // parameter.
            string sql = String.Format("sp_helptext '{0}'", name);

            try
            {
                StringBuilder returnValue = new StringBuilder(4096);
                SqlCommand command = new SqlCommand("sp_helptext", _conn);
                command.CommandType = System.Data.CommandType.StoredProcedure;
                // A null name is sent as DBNull rather than being left out.
                command.Parameters.AddWithValue("@objname", (object)name ?? DBNull.Value);

                SqlDataReader reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        // sp_helptext returns the source as several rows of text, so appending
                        // column 0 of each row in order rebuilds the full text.
                        returnValue.Append(reader.GetString(0));
                    }
                }
                // Only the reader is closed; the connection stays open for further calls.
                reader.Close();

                return returnValue.ToString();
            }
            catch (Exception ex)
            {
                // The original exception goes into the message text, not InnerException, so
                // callers cannot catch it by its type.
                throw new Exception(String.Format("Command:  GetStoredProcedureText | SQL: {0} ", sql) + ex.ToString());
            }
        }

        /// <summary>
        /// Returns a list of stored procedures
        /// </summary>
        /// <returns></returns>
        public List<Sproc> GetListOfSprocs()
        {
            try
            {
                List<Sproc> returnValue = new List<Sproc>();

                Open();

                string sql = @"sp_stored_procedures";

                SqlCommand command = new SqlCommand(sql, _conn);
                command.CommandType = System.Data.CommandType.StoredProcedure;

                SqlDataReader reader = command.ExecuteReader();

                if (reader.HasRows)
                {
                    while (reader.Read())
                    {
                        Sproc sproc = new Sproc();
                        sproc.UserName = reader["PROCEDURE_OWNER"].ToString();
                        // PROCEDURE_NAME comes back with a numbered suffix such as "MyProc;1"; the
                        // name is taken as field 1 of that value when split on ";".
                        sproc.SprocName = StringUtil.GetField(reader["PROCEDURE_NAME"].ToString(), 1, ";");

                        //Skip system stored procedures
                        if (sproc.UserName != @"sys")
                        {
                            returnValue.Add(sproc);
                        }
                    }
                }

                reader.Close();

                // Because the connection is closed here, GetStoredProcedureText needs Open to be
                // called again first.
                Close();

                return returnValue;
            }
            catch (Exception ex)
            {
                throw new Exception(String.Format("Command:  GetListOfSprocs | SQL: {0} | ", @"sp_stored_procedures") + ex.ToString());
            }
        }



        public void Open()
        {
            // The connection object is created once and then reused on later calls.
            if (_conn == null)
                _conn = new SqlConnection(_connectionString);

            // Only the Closed state triggers Open, so a connection in any other state is left as
            // it is.
            if (_conn.State == System.Data.ConnectionState.Closed)
                _conn.Open();
        }

        public void Close()
        {
            if (_conn != null)
            {
                // A null connection, or one that is already closed, makes this call do nothing.
                if (_conn.State == System.Data.ConnectionState.Open)
                    _conn.Close();
            }
        }

        public void Dispose()
        {
            // This closes the SqlConnection without disposing it, so Open can reopen the same
            // object afterwards.
            Close();
        }
    }
}

using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;

namespace KellermanSoftware.NetCachingLibrary.DatabaseProviders
{
    /// <summary>
    /// Contains methods for database access
    /// </summary>
    public abstract class BaseDatabaseProvider : IDisposable
    {
        /// <summary>
        /// Built from the provider names passed by the subclass constructor; every connection this
        /// provider opens comes from it.
        /// </summary>
        private readonly ReflectionBasedDbFactory _dbFactory;
        /// <summary>
        /// Created lazily by OpenConnection and reused by every command; it is also the lock object
        /// for transaction and open/close steps.
        /// </summary>
        private IDbConnection _connection;
        /// <summary>
        /// Non-null only between BeginTransaction and Commit or Rollback; CreateCommand attaches it
        /// to every command built in that window.
        /// </summary>
        private IDbTransaction _transaction;
        private bool _disposed;

        /// <summary>
        /// Checks to see if a table exists in your database
        /// </summary>
        /// <param name="tableName">The name of the table you want to check for existence</param>
        /// <returns>True if the table exists</returns>
        public abstract bool TableExists(string tableName);

        /// <summary>
        /// Gets the correct SQL to truncate a table for this provider
        /// </summary>
        /// <param name="tableName">The name of the table to truncate</param>
        /// <returns>String of text</returns>
        public abstract string GetTruncateSql(string tableName);

        /// <summary>
        /// The parameter prefix to use for queries. Typically . for access and MySql and @ for SQL server
        /// </summary>
        public abstract string ParameterPrefix { get; set; }

        /// <summary>
        /// Starts empty rather than null, so the IsNullOrEmpty checks in subclasses see an empty
        /// value before it is set.
        /// </summary>
        private string _connectionString = String.Empty;

        /// <summary>
        /// The connection string for this database
        /// </summary>
        public virtual string ConnectionString
        {
            get
            {
                return _connectionString;
            }
            set
            {
                // The new value is stored before the old connection is dropped, so the next
                // OpenConnection builds a connection with this string.
                _connectionString = value;

                //Close any existing connection
                CloseConnection();

                // Clearing the field forces OpenConnection to create a fresh connection, because
                // an existing IDbConnection keeps its old string.
                Connection = null;
            }
        }

        /// <summary>
        /// Checks to see if the database specified in the connection string exists
        /// </summary>
        /// <param name="databaseName">The name of the database to see if exists</param>
        /// <returns>True if the database name exists</returns>
        public abstract bool DatabaseExists(string databaseName);

        /// <summary>
        /// Creates a database
        /// </summary>
        /// <param name="databaseName">The database name to create</param>
        public abstract void CreateDatabase(string databaseName);

        /// <summary>
        /// Gets the database server date.
        /// </summary>
        /// <returns>The datetime from the database server</returns>
        public abstract DateTime GetDatabaseServerDate();

        /// <summary>
        /// The three type names are tried first by reflection; the invariant name is the fallback
        /// through DbProviderFactories.
        /// </summary>
        protected BaseDatabaseProvider(string providerInvariantName, string assemblyName, string connectionTypeName, string commandTypeName)
        {
            _dbFactory = new ReflectionBasedDbFactory(providerInvariantName, assemblyName, connectionTypeName, commandTypeName);
        }

        /// <summary>
        /// Starts a transaction on the connection. When the transaction is finished Commit it in order to write all changes
        /// </summary>
        public virtual void BeginTransaction()
        {
            // Opening first guarantees _connection is non-null before it is used as the lock
            // object below.
            OpenConnection();

            lock (_connection)
            {
                // A second call while a transaction is pending keeps the existing one, so
                // transactions do not nest.
                if (_transaction == null)
                {
                    _transaction = _connection.BeginTransaction();
                }
            }
        }

        /// <summary>
        /// Commits a transaction - writing all changes to the database
        /// </summary>
        public virtual void CommitTransaction()
        {

            //Close out and write all transactions
            lock (_connection)
            {
                // With no pending transaction this is a no-op. The lock needs a connection to
                // exist, so calling it before any connection is opened fails.
                if (_transaction != null)
                {
                    _transaction.Commit();
                    // Cleared so later commands run without a transaction and BeginTransaction can
                    // start a new one.
                    _transaction = null;
                }
            }

        }

        /// <summary>
        /// Rollback a transaction
        /// </summary>
        public virtual void RollbackTransaction()
        {
            lock (_connection)
            {
                if (_transaction != null)
                {
                    // Same rule as commit: the field is cleared so later commands no longer enlist
                    // in the rolled-back transaction.
                    _transaction.Rollback();
                    _transaction = null;
                }
            }
        }

        /// <summary>
        /// Truncates a table.
        /// </summary>
        /// <param name="tableName">The name of the table.</param>
        /// <returns>Long integer - 0 if no records</returns>
        public long TruncateTable(string tableName)
        {
            String sql = GetTruncateSql(tableName);
            // Whatever the truncate statement returns as its first column is converted to a long;
            // the summary says this is 0 when there are no records.
            return ConvertUtil.cLong(ExecuteScalar(sql));
        }

        /// <summary>
        /// The IDbConnection for this provider. You do not need to set this. The connection is created when needed.
        /// </summary>
        public virtual IDbConnection Connection
        {
            get { return _connection; }
            set { _connection = value; }
        }

        /// <summary>
        /// Close database connection
        /// </summary>
        public virtual void CloseConnection()
        {
            if (_connection != null)
            {
                // Guarded by the null check above, since lock throws on a null reference.
                lock (_connection)
                {
                    if (_connection.State == ConnectionState.Open)
                    {
                        _connection.Close();
                    }
                }
            }
        }

        /// <summary>
        /// Opens the database connection
        /// </summary>
        public virtual void OpenConnection()
        {
            if (_connection == null)
            {
                // First use: the connection is created, given the current string and opened in one
                // step.
                _connection = CreateConnection();

                _connection.ConnectionString = ConnectionString;

                lock (_connection)
                {
                    _connection.Open();
                }
            }
            else
            {
                lock (_connection)
                {
                    // Only a Closed connection is reopened; other states such as Open are left as
                    // they are.
                    if (_connection.State == ConnectionState.Closed)
                    {
                        _connection.Open();
                    }
                }
            }
        }

        /// <summary>
        /// Creates an IDbConnection for the database provider
        /// </summary>
        /// <returns>Returns an IDbConnection</returns>
        protected IDbConnection CreateConnection()
        {
            return _dbFactory.CreateConnection();
        }

        /// <summary>
        /// Executes a SQL using the supplied IDataParameters using named parameters
        /// </summary>
        /// <param name="sql">
        /// SQL Code. A query like "SELECT * FROM Customer WHERE ID = @ID" will have @ID replaced with the correct parameter prefix
        /// </param> 
        /// <param name="parameters">
        /// The list of parameters the method call will use - accessible via ParameterName like "ID"
        /// </param>
        /// <returns>
        /// Number of rows affected
        /// </returns>
        public virtual int ExecuteNonQuery(string sql, Dictionary<string, object> parameters)
        {
            // CreateCommand opens the connection itself, so no explicit OpenConnection is needed
            // here.
            IDbCommand command = CreateCommand(sql);

            AddParameters(command, parameters);

            return command.ExecuteNonQuery();
        }

        /// <summary>
        /// Execute a SQL statement - NonQuery
        /// </summary>
        /// <param name="sql">SQL statement</param>
        /// <returns>Number or records effected</returns>
        public virtual int ExecuteNonQuery(string sql)
        {
            // An empty dictionary rather than null, because AddParameters enumerates it.
            return ExecuteNonQuery(sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// Executes and returns the first Column of the first row
        /// </summary>
        /// <param name="sql">
        /// SQL Code. A query like "SELECT * FROM Customer WHERE ID = @ID" will have @ID replaced with the correct parameter prefix
        /// </param> 
        /// <param name="parameters">
        /// The list of parameters the method call will use - accessible via ParameterName like "ID"
        /// </param>
        /// <returns>Returns the first column and first row of the sql executed</returns>
        public virtual object ExecuteScalar(string sql, Dictionary<string, object> parameters)
        {
            OpenConnection();

            IDbCommand command = CreateCommand(sql);

            AddParameters(command, parameters);

            return command.ExecuteScalar();
        }

        /// <summary>
        /// Executes and returns the first Column of the first row
        /// </summary>
        /// <param name="sql">SQL code to execute</param>
        /// <returns>Returns the first column and first row of the sql executed</returns>
        public virtual object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// Replaces any @ with the correct character for OleDb
        /// </summary>
        /// <param name="sql">Original SQL code</param>
        /// <returns>Cleaned SQL code</returns>
        private string CleanSql(string sql)
        {
            // Every '@' in the text is replaced, including any inside string literals. With the
            // prefix "@" both shown providers make this an identity.
            return sql.Replace("@", ParameterPrefix);
        }

        /// <summary>
        /// Execute an IDbCommand and return a list of dictionary objects with each item having the ColumnName and value
        /// </summary>
        /// <param name="sql">SQl statement to execute</param>
        /// <param name="parameters">
        /// The list of parameters the method call will use - accessible via ParameterName like "ID"
        /// </param>
        /// <returns>A list of dictionary objects - rows of data</returns>
        public virtual List<Dictionary<string, object>> Load(string sql, Dictionary<string, object> parameters)
        {
            IDbCommand command = CreateCommand(sql);

            //Add params
            AddParameters(command, parameters);

            return GetRecords(command);
        }

        /// <summary>
        /// Execute an IDbCommand and return a list of dictionary objects with each item having the ColumnName and value
        /// </summary>
        /// <param name="sql">SQl statement to execute</param>
        /// <returns>A list of dictionary objects - rows of data</returns>
        public virtual List<Dictionary<string, object>> Load(string sql)
        {
            return Load(sql, new Dictionary<string, object>());
        }

        /// <summary>
        /// Checks to see if a SQL statement will return at least one record
        /// </summary>
        /// <param name="sql">The query to execute</param>
        /// <returns>True at the first record found</returns>
        public virtual bool RecordExists(string sql)
        {
            return Load(sql).Count > 0;
        }

        /// <summary>
        /// Checks to see if a SQL statement will return at least one record
        /// </summary>
        /// <param name="sql">The SQL Statement to execute</param>
        /// <param name="parameters">The parameters to use in the SQL call</param>
        /// <returns>True at the first record found</returns>
        public virtual bool RecordExists(string sql, Dictionary<string, object> parameters)
        {
            return (Load(sql, parameters).Count > 0);
        }

        /// <summary>
        /// Returns a list of dictionary objects
        /// </summary>
        /// <param name="command">IDbCommand that is executed</param>
        /// <returns>List of dictionary elements</returns>
        protected List<Dictionary<string, object>> GetRecords(IDbCommand command)
        {
            List<Dictionary<string, object>> results = new List<Dictionary<string, object>>();

            // The reader is disposed before the list is returned, so all rows are copied into
            // dictionaries first.
            using (IDataReader reader = command.ExecuteReader())
            {
                if (reader != null)
                {
                    while (reader.Read())
                    {
                        Dictionary<string, object> element = new Dictionary<string, object>();

                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            // Add throws on a duplicate key, so a result with two columns of the
                            // same name fails; alias such columns in the query.
                            element.Add(reader.GetName(i), reader[i]);
                        }

                        results.Add(element);
                    }
                }
            }

            return results;
        }

        /// <summary>
        /// Creates an IDbCommand
        /// </summary>
        /// <param name="sql">The sql for the Command</param>
        /// <returns>IDbCommand</returns>
        protected IDbCommand CreateCommand(string sql)
        {
            //Verify connection is open 
            OpenConnection();

            //Verify the correct parameter is being used
            sql = CleanSql(sql);

            //Create the command
            IDbCommand command = _connection.CreateCommand();
            command.CommandText = sql;

            //Assign the transaction if one exists
            if (_transaction != null)
            {
                command.Transaction = _transaction;
            }

            return command;
        }

        /// <summary>
        /// Adds parameters to an existing command. Key for dictionary is parameter name.
        /// </summary>
        /// <param name="command">The command you are adding parameters to</param>
        /// <param name="parameterValues">Parameter name-value combos</param>
        protected virtual void AddParameters(IDbCommand command, Dictionary<string, object> parameterValues)
        {
            // Keys get the prefix and null or DateTime.MinValue values become DBNull before the
            // parameters are created.
            parameterValues = CleanParameters(parameterValues, ParameterPrefix);

            foreach (KeyValuePair<string, object> kvp in parameterValues)
            {
                //Create a named param
                IDbDataParameter param = command.CreateParameter();

                // Spaces are stripped from the name so that a column such as "First Name" matches
                // the parameter @FirstName that Insert and Update write into the SQL.
                param.ParameterName = kvp.Key.Replace(" ", String.Empty);

                SetParameter(param, kvp.Value);

                //Add to command
                command.Parameters.Add(param);
            }
        }

        /// <summary>
        /// Sets a parameter with the value provided.
        /// </summary>
        /// <param name="parameter">Parameter to set the value in.</param>
        /// <param name="parameterValue">The value to set.</param>
        protected virtual void SetParameter(IDbDataParameter parameter, object parameterValue)
        {
            // A char array is turned into a string before it is passed to the driver.
            if (parameterValue is Char[])
            {
                parameterValue = new string((char[])parameterValue);
            }

            parameter.Value = parameterValue;
        }

        /// <summary>
        /// Inserts a set of values into a table using named parameters - no parameter for primary key is sent
        /// </summary>
        /// <param name="tableName">The table name to insert into</param>
        /// <param name="parameters">The name-values for the insert. Be sure these match your parameter name without the @</param>
        /// <returns>Number of rows affected</returns>
        public int Insert(string tableName, Dictionary<string, object> parameters)
        {
            // After this every key starts with the prefix, so the check below always strips it,
            // and the Substring(1) there assumes the prefix is a single character.
            parameters = CleanParameters(parameters, ParameterPrefix);

            string sql = String.Empty;

            StringBuilder columns = new StringBuilder();
            StringBuilder columnStrings = new StringBuilder(4096);
            StringBuilder columnParameters = new StringBuilder(4096);

            columns.AppendFormat("INSERT INTO {0}{1}", tableName, Environment.NewLine);

            foreach (string columnName in parameters.Keys)
            {
                string columnNameWithoutParameter = columnName;

                //Remove @
                if (columnNameWithoutParameter.StartsWith(ParameterPrefix))
                {
                    // Column "@Name" becomes Name in the column list and @Name in the VALUES list.
                    columnNameWithoutParameter = columnNameWithoutParameter.Substring(1);
                }

                columnStrings.AppendFormat("    {0},{1}", columnNameWithoutParameter, Environment.NewLine);
                columnParameters.AppendFormat("    {0}{1},{2}", ParameterPrefix, columnNameWithoutParameter.Replace(" ", string.Empty), Environment.NewLine);
            }



            columns.AppendLine("(");
            // Strips the trailing comma and newline left by the loop. Example with keys "@A" and
            // "@B": INSERT INTO T ( A, B ) VALUES ( @A, @B ).
            columns.Append(StringUtil.TakeOffEnd(columnStrings.ToString(), "," + Environment.NewLine));
            columns.AppendLine(")");

            columns.AppendLine("VALUES (");

            columns.Append(StringUtil.TakeOffEnd(columnParameters.ToString(), "," + Environment.NewLine));
            columns.AppendLine(")");

            sql = columns.ToString();

            return ExecuteNonQuery(sql, parameters);
        }

        /// <summary>
        /// Updates a table using primary key and named parameters
        /// </summary>
        /// <param name="tableName">The table name to insert into</param>
        /// <param name="primaryKey">
        /// The parameter name for the primary key of your table, typically ID. Include a "@" as the 
        /// first character in order to generate parameter names that match your primary key
        /// </param>
        /// <param name="primaryKeyValue">The value for the primary key</param>
        /// <param name="parameters">The name-values for the insert. Be sure these match your parameter name without the @</param>
        /// <returns>Number of rows affected</returns>
        public int Update(string tableName, string primaryKey, object primaryKeyValue, Dictionary<string, object> parameters)
        {
            string sql = String.Empty;

            // As in Insert, every key now carries the prefix; the primary key is added afterwards
            // and is therefore not in the SET list.
            parameters = CleanParameters(parameters, ParameterPrefix);

            StringBuilder columns = new StringBuilder(4096);
            StringBuilder update = new StringBuilder(4096);

            columns.AppendFormat("UPDATE {0}{1}SET {1}", tableName, Environment.NewLine);


            foreach (string columnName in parameters.Keys)
            {
                string columnNameWithoutParameter = columnName;

                //Remove @
                if (columnNameWithoutParameter.StartsWith(ParameterPrefix))
                {
                    columnNameWithoutParameter = columnNameWithoutParameter.Substring(1);
                }

                update.AppendFormat("\t{0} = {1}{2},{3}",
                    columnNameWithoutParameter,
                    ParameterPrefix, columnNameWithoutParameter.Replace(" ", String.Empty),
                    Environment.NewLine);
            }

            columns.AppendLine(StringUtil.TakeOffEnd(update.ToString(), "," + Environment.NewLine));


            // The prefix is stripped here so that "@ID" or "ID" both produce WHERE ID = @ID.
            if (primaryKey.StartsWith(ParameterPrefix))
            {
                primaryKey = primaryKey.Substring(1);
            }

            columns.AppendFormat("{3}WHERE {0} = {1}{2}{3}", primaryKey, ParameterPrefix, primaryKey.Replace(" ", String.Empty), Environment.NewLine);


            // Stored under the prefixed name, so if the key also appears in parameters the entry
            // is replaced rather than duplicated when ExecuteNonQuery runs CleanParameters again.
            parameters[String.Format("{0}{1}", ParameterPrefix, primaryKey)] = primaryKeyValue;

            sql = columns.ToString();

            return ExecuteNonQuery(sql, parameters);
        }

        private static Dictionary<string, object> CleanParameters(Dictionary<string, object> parameters, string parameterPrefix)
        {
            string parameterName;
            object parameterValue;

            Dictionary<string, object> cleanDictionary = new Dictionary<string, object>();

            foreach (string key in parameters.Keys)
            {
                //Parameter must start with @
                if (key.StartsWith(parameterPrefix))
                {
                    parameterName = key;
                }
                else
                {
                    parameterName = String.Format("{0}{1}", parameterPrefix, key);
                }

                if (parameters[key] == null)
                {
                    parameterValue = DBNull.Value;
                }
                else if (parameters[key].GetType() == typeof(DateTime) && (ConvertUtil.cDate(parameters[key])) == DateTime.MinValue)
                {
                    parameterValue = DBNull.Value;
                }
                else
                {
                    parameterValue = parameters[key];
                }

                cleanDictionary.Add(parameterName, parameterValue);
            }

            return cleanDictionary;
        }

        /// <summary>
        /// Closes the connection if it is not disposed
        /// </summary>
        public void Dispose()
        {
            // Runs once; a second call, or a call when no connection was ever opened, does
            // nothing.
            if (!_disposed && Connection != null)
            {
                _disposed = true;
                CloseConnection();
                Connection.Dispose();
                Connection = null;
            }
        }
    }
}

/*
 * Wraps an ADO.NET driver, loaded by reflection, in one provider object that owns a single lazily
 * created connection and at most one pending transaction. Every query method goes through
 * CreateCommand, which logs the statement, opens the connection, enlists the current transaction
 * and adds parameters. Any failure is rethrown as a SqlException carrying the SQL and parameters.
 * Table loads build SELECT text whose row limit depends on which of ITopProvider,
 * IRowNumberProvider or ILimitProvider the concrete class implements, and paging defers to
 * IPagingProvider when it is present. Schema reading, CLR type mapping and DDL generation are
 * shared here, while dialect-specific pieces stay abstract for each subclass. The connection stays
 * open between calls until CloseConnection or Dispose, and CloseConnection does nothing while a
 * transaction is pending.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// The provider-neutral part of every database provider: connection, transactions, running SQL
    /// with parameters, loading records and building the DDL the providers share. The driver is
    /// loaded by name through ReflectionBasedDbFactory.
    /// </summary>
    public abstract class BaseDatabaseProvider : IDatabaseProvider
    {
        /// <summary>
        /// Builds driver objects from the names given to the constructor; the shared connection,
        /// extra connections and data adapters all come from it.
        /// </summary>
        private readonly ReflectionBasedDbFactory _factory;
        private readonly string _providerInvariantName;
        private readonly string _assemblyName;
        private readonly string _connectionTypeName;
        private readonly string _commandTypeName;
        /// <summary>
        /// The one shared connection, created on the first read of Connection and reused by every
        /// command until Dispose clears it.
        /// </summary>
        private IDbConnection _connection;
        /// <summary>
        /// Set between BeginTransaction and Commit or Rollback; CreateCommand enlists each command
        /// in it, and CloseConnection will not close while it is set.
        /// </summary>
        private IDbTransaction _transaction;
        /// <summary>
        /// Kept apart from the connection so a value set before the connection exists, or while it
        /// is open, is applied when the connection is next created or opened.
        /// </summary>
        private string _connectionString;

        protected BaseDatabaseProvider(string providerInvariantName, string assemblyName, string connectionTypeName, string commandTypeName)
        {
            _providerInvariantName = providerInvariantName;
            _assemblyName = assemblyName;
            _connectionTypeName = connectionTypeName;
            _commandTypeName = commandTypeName;
            _factory = new ReflectionBasedDbFactory(providerInvariantName, assemblyName, connectionTypeName, commandTypeName);
        }

        #region Properties

        public virtual string ConnectionString
        {
            get { return _connectionString; }
            set
            {
                _connectionString = value;
                // Only a closed connection takes the new string at once; an open one keeps its old
                // value until it is closed, and OpenConnection then copies _connectionString onto
                // it before the next Open.
                if (_connection != null && _connection.State == ConnectionState.Closed)
                    _connection.ConnectionString = value;
            }
        }

        public IDbConnection Connection
        {
            get
            {
                // Created lazily, so constructing a provider never loads the driver; a null from
                // the factory means the named type could not be built, and it is turned into a
                // TypeLoadException naming the type and assembly.
                if (_connection == null)
                {
                    _connection = _factory.CreateConnection();
                    if (_connection == null)
                        throw new TypeLoadException("Could not create a connection of type " + _connectionTypeName + " from " + _assemblyName);
                    if (_connectionString != null)
                        _connection.ConnectionString = _connectionString;
                }
                return _connection;
            }
            set
            {
                _connection = value;
                // Adopting the assigned connection's string keeps ConnectionString in step with
                // it; if that connection has an empty string, the stored value is kept and
                // OpenConnection will copy it onto the connection.
                if (value != null && !string.IsNullOrEmpty(value.ConnectionString))
                    _connectionString = value.ConnectionString;
            }
        }

        public IDbTransaction Transaction
        {
            get { return _transaction; }
        }

        public abstract string ParameterPrefix { get; set; }

        public bool IsInTransaction
        {
            get { return _transaction != null; }
        }

        public bool IsConnectionOpen
        {
            get { return _connection != null && _connection.State == ConnectionState.Open; }
        }

        public virtual bool SupportComments
        {
            get { return true; }
        }

        /// <summary>The database the open connection uses (ChangeDatabase may have changed it), else the connection string's.</summary>
        public virtual string DatabaseName
        {
            get
            {
                if (IsConnectionOpen && !string.IsNullOrEmpty(_connection.Database))
                    return _connection.Database;
                return GetDatabaseNameFromConnectionString();
            }
        }

        public virtual string DirtyReadClause
        {
            get { return string.Empty; }
        }

        public virtual string FriendlyProviderName
        {
            // Every occurrence of Provider in the type name is removed, not only a suffix; for
            // example, a class named XyzProvider yields Xyz.
            get { return GetType().Name.Replace("Provider", string.Empty); }
        }

        public virtual bool IsFileBasedDatabase
        {
            get { return false; }
        }

        #endregion

        #region Connection and transactions

        public virtual void OpenConnection()
        {
            // Returning early leaves an already open connection untouched, including its
            // connection string.
            if (IsConnectionOpen)
                return;
            var connection = Connection;
            // A connection that is neither open nor closed, such as a broken one, is closed first
            // so that Open can be called on it.
            if (connection.State != ConnectionState.Closed)
                connection.Close();
            // Copies the latest ConnectionString, which may have been set while the connection was
            // open, before opening.
            if (connection.ConnectionString != _connectionString)
                connection.ConnectionString = _connectionString;
            connection.Open();
        }

        public virtual void CloseConnection()
        {
            // While a transaction is pending, the connection must stay open for it, so the call is
            // silently skipped; commit or roll back first.
            if (_transaction != null)
                return;
            if (_connection != null && _connection.State != ConnectionState.Closed)
                _connection.Close();
        }

        /// <summary>Opens and closes a connection; returns an empty string or the error.</summary>
        public virtual string ConnectionValid()
        {
            // Remembers the prior state, so a connection the caller already had open stays open
            // and one opened only for this check is closed again. If it was already open,
            // OpenConnection returns at once and success is reported without contacting the
            // server. A failed open returns its message instead of throwing.
            bool wasOpen = IsConnectionOpen;
            try
            {
                OpenConnection();
                return string.Empty;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
            finally
            {
                if (!wasOpen)
                    CloseConnection();
            }
        }

        public virtual void BeginTransaction()
        {
            // Opens the connection first, because a transaction can only be started on an open
            // connection.
            OpenConnection();
            _transaction = Connection.BeginTransaction();
        }

        public virtual void CommitTransaction()
        {
            // Throws rather than succeeding silently when nothing is pending; clearing the field
            // afterwards makes IsInTransaction false and lets CloseConnection close the connection
            // again.
            if (_transaction == null)
                throw new InvalidOperationException("There is no transaction to commit");
            _transaction.Commit();
            _transaction.Dispose();
            _transaction = null;
        }

        public virtual void RollbackTransaction()
        {
            // Same rules as CommitTransaction: it throws when no transaction exists, then disposes
            // and clears the field.
            if (_transaction == null)
                throw new InvalidOperationException("There is no transaction to roll back");
            _transaction.Rollback();
            _transaction.Dispose();
            _transaction = null;
        }

        public void Dispose()
        {
            // The transaction is disposed without an explicit commit or rollback, and before the
            // connection it belongs to; both fields are cleared, so a later read of Connection
            // builds a fresh connection.
            if (_transaction != null)
            {
                _transaction.Dispose();
                _transaction = null;
            }
            if (_connection != null)
            {
                _connection.Dispose();
                _connection = null;
            }
        }

        #endregion

        #region Running SQL

        /// <summary>Where each statement is logged, with its parameters; null for no logging.</summary>
        public System.IO.Stream Log { get; set; }

        /// <summary>
        /// Writes one block per statement: the local time with milliseconds and the friendly
        /// provider name, the SQL, one indented line per parameter with null shown as NULL, then a
        /// blank line. The block is encoded as UTF-8 and flushed at once, so each entry reaches the
        /// stream before the statement runs.
        /// </summary>
        private void WriteLog(string sql, Dictionary<string, object> parameters)
        {
            var sb = new StringBuilder();
            sb.AppendLine(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + FriendlyProviderName);
            sb.AppendLine(sql);
            if (parameters != null)
            {
                foreach (KeyValuePair<string, object> pair in parameters)
                    sb.AppendLine(string.Format("  {0} = {1}", pair.Key, pair.Value ?? "NULL"));
            }
            sb.AppendLine();
            byte[] bytes = Encoding.UTF8.GetBytes(sb.ToString());
            Log.Write(bytes, 0, bytes.Length);
            Log.Flush();
        }

        protected IDbCommand CreateCommand(string sql, Dictionary<string, object> parameters)
        {
            // Logging comes before OpenConnection, so a statement is recorded even when the
            // connection cannot be opened.
            if (Log != null)
                WriteLog(sql, parameters);
            OpenConnection();
            IDbCommand command = Connection.CreateCommand();
            command.CommandText = sql;
            // Every command is enlisted in the current transaction, which is null outside one, so
            // statements issued between BeginTransaction and Commit run inside it. The connection
            // is left open afterwards; callers dispose only the command.
            command.Transaction = _transaction;
            if (parameters != null && parameters.Count > 0)
                AddParameters(command, parameters);
            return command;
        }

        /// <summary>Adds one parameter for each value; names are given the prefix and lose spaces.</summary>
        protected virtual void AddParameters(IDbCommand command, Dictionary<string, object> parameterValues)
        {
            // The prefix is passed to Common.CleanParameters, and spaces are then stripped from
            // each resulting name, matching the space-free placeholders LoadOne writes into its
            // SQL.
            parameterValues = Common.CleanParameters(parameterValues, ParameterPrefix);
            foreach (KeyValuePair<string, object> val in parameterValues)
            {
                IDbDataParameter parameter = command.CreateParameter();
                parameter.ParameterName = val.Key.Replace(" ", string.Empty);
                SetParameter(parameter, val.Value);
                command.Parameters.Add(parameter);
            }
        }

        /// <summary>Sets a parameter's value; null becomes DBNull and an enum its number.</summary>
        protected virtual void SetParameter(IDbDataParameter parameter, object value)
        {
            // DBNull.Value is how ADO.NET parameters carry SQL NULL.
            if (value == null)
            {
                parameter.Value = DBNull.Value;
                return;
            }
            // An enum is sent as its underlying number; for example, the value 2 of an int-based
            // enum becomes the int 2.
            if (value.GetType().IsEnum)
                value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
            // A TimeSpan is sent as a DateTime on the first day of year one: 1 hour 30 minutes
            // becomes 0001-01-01 01:30:00. This matches GetDbTypeForClrType, which maps TimeSpan
            // to DbType.DateTime.
            if (value is TimeSpan)
                value = DateTime.MinValue.Add((TimeSpan)value);
            parameter.Value = value;
        }

        /// <summary>
        /// An existing SqlException is returned unchanged, so an exception rethrown through several
        /// of these methods is not wrapped twice; any other exception becomes the inner exception
        /// of a new SqlException that records the failing SQL and parameters.
        /// </summary>
        protected SqlException NewSqlException(Exception ex, string sql, Dictionary<string, object> parameters)
        {
            if (ex is SqlException)
                return (SqlException)ex;
            return new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
        }

        public int ExecuteNonQuery(string sql)
        {
            return ExecuteNonQuery(sql, null);
        }

        public virtual int ExecuteNonQuery(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                // Only the command is disposed; the shared connection opened by CreateCommand
                // remains open for the next call.
                using (IDbCommand command = CreateCommand(sql, parameters))
                {
                    return command.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, sql, parameters);
            }
        }

        public object ExecuteScalar(string sql)
        {
            return ExecuteScalar(sql, null);
        }

        public virtual object ExecuteScalar(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateCommand(sql, parameters))
                {
                    return command.ExecuteScalar();
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, sql, parameters);
            }
        }

        public List<Dictionary<string, object>> Load(string sql)
        {
            return Load(sql, null);
        }

        public virtual List<Dictionary<string, object>> Load(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateCommand(sql, parameters))
                {
                    return ReadRecords(command);
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, sql, parameters);
            }
        }

        /// <summary>Reads every row of a command into dictionaries keyed by column name; DBNull becomes null.</summary>
        protected List<Dictionary<string, object>> ReadRecords(IDbCommand command)
        {
            var records = new List<Dictionary<string, object>>();
            // Record keys compare without regard to case, so record["ID"] and record["id"] reach
            // the same value; when two columns share a name, the later one overwrites the earlier.
            using (IDataReader reader = command.ExecuteReader())
            {
                // Moves to further result sets only while nothing has been read, so empty leading
                // result sets are skipped and, once one result set yields rows, the rest are
                // ignored. With no rows in any result set, the result is an empty list, never
                // null.
                do
                {
                    while (reader.Read())
                    {
                        var record = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);
                        for (int i = 0; i < reader.FieldCount; i++)
                        {
                            object value = reader.GetValue(i);
                            record[reader.GetName(i)] = value == DBNull.Value ? null : value;
                        }
                        records.Add(record);
                    }
                } while (records.Count == 0 && reader.NextResult());
            }
            return records;
        }

        public void FillDataTable(DataTable dataTable, string sql)
        {
            FillDataTable(dataTable, sql, null);
        }

        public virtual void FillDataTable(DataTable dataTable, string sql, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateCommand(sql, parameters))
                {
                    // Prefers the driver's data adapter; when none is available, the reader path
                    // fills the table through DataTable.Load instead.
                    DbDataAdapter adapter = CreateDataAdapter(command);
                    if (adapter != null)
                    {
                        adapter.Fill(dataTable);
                        return;
                    }
                    using (IDataReader reader = command.ExecuteReader())
                    {
                        dataTable.Load(reader);
                    }
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, sql, parameters);
            }
        }

        /// <summary>A data adapter of the driver for the command, or null when the driver has none.</summary>
        protected virtual DbDataAdapter CreateDataAdapter(IDbCommand selectCommand)
        {
            // A factory that throws NotSupportedException for adapters is treated like one that
            // returns null, which sends FillDataTable to its reader path. The casts require the
            // driver's connection and command to derive from DbConnection and DbCommand.
            DbDataAdapter adapter = null;
            try
            {
                adapter = _factory.CreateDataAdapter((DbConnection)Connection);
            }
            catch (NotSupportedException)
            {
            }
            if (adapter != null)
                adapter.SelectCommand = (DbCommand)selectCommand;
            return adapter;
        }

        public DataTable GetDataTable(string sql)
        {
            return GetDataTable(sql, null);
        }

        public virtual DataTable GetDataTable(string sql, Dictionary<string, object> parameters)
        {
            var dataTable = new DataTable();
            FillDataTable(dataTable, sql, parameters);
            return dataTable;
        }

        public bool RecordExists(string sql)
        {
            return RecordExists(sql, null);
        }

        public virtual bool RecordExists(string sql, Dictionary<string, object> parameters)
        {
            try
            {
                using (IDbCommand command = CreateCommand(sql, parameters))
                using (IDataReader reader = command.ExecuteReader())
                {
                    // True when the first result set has at least one row; the row's values are
                    // never read.
                    return reader.Read();
                }
            }
            catch (Exception ex)
            {
                throw NewSqlException(ex, sql, parameters);
            }
        }

        public virtual long GetMaxPrimaryKey(string tableName, string primaryKey)
        {
            // The column is wrapped but the table name is inserted as given. MAX over an empty
            // table is SQL NULL, which arrives as DBNull and is returned as 0, so a caller adding
            // 1 starts keys at 1.
            string sql = string.Format("SELECT MAX({0}) FROM {1}", Wrap(primaryKey), tableName);
            object result = ExecuteScalar(sql);
            if (result == null || result == DBNull.Value)
                return 0;
            return Convert.ToInt64(result);
        }

        public virtual long CountRecordsInTable(string tableName)
        {
            // COUNT(*) yields one row even for an empty table, so Convert.ToInt64 receives 0
            // rather than null.
            return Convert.ToInt64(ExecuteScalar("SELECT COUNT(*) FROM " + Wrap(tableName)));
        }

        #endregion

        #region Loading from a table

        public virtual Dictionary<string, object> LoadOne(string tableName, string columnName, object columnValue)
        {
            // Builds the condition and its parameter from the same space-stripped name: column
            // First Name with prefix @ gives WHERE [First Name] = @FirstName and the parameter key
            // @FirstName, so the placeholder matches the name AddParameters produces.
            string sql = string.Format("WHERE {0} = {1}{2}", Wrap(columnName), ParameterPrefix, columnName.Replace(" ", string.Empty));
            var parameters = new Dictionary<string, object>();
            parameters.Add(ParameterPrefix + columnName.Replace(" ", string.Empty), columnValue);
            return LoadOne(tableName, sql, parameters);
        }

        public Dictionary<string, object> LoadOne(string tableName)
        {
            return LoadOne(tableName, null, null);
        }

        public virtual Dictionary<string, object> LoadOne(string tableName, string whereClause, Dictionary<string, object> parameters)
        {
            // Asks for at most one row and returns null when nothing matches; with no where
            // clause, it returns the first row in whatever order the database yields.
            return LoadTop(tableName, whereClause, parameters, null, 1).FirstOrDefault();
        }

        public List<Dictionary<string, object>> LoadTop(string tableName, int maxRecords)
        {
            return LoadTop(tableName, null, null, null, maxRecords);
        }

        public List<Dictionary<string, object>> LoadTop(string tableName, string orderBy, int maxRecords)
        {
            return LoadTop(tableName, null, null, orderBy, maxRecords);
        }

        public virtual List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, Dictionary<string, object> parameters, string orderBy, int maxRecords)
        {
            // The table name is wrapped here, so callers may pass bare or schema-qualified names;
            // the order-by text goes through Common.OrderByClause before the dialect-specific
            // SELECT is built.
            string sql = BuildTopRecordsSql(WrapTableName(tableName), whereClause, Common.OrderByClause(orderBy), maxRecords);
            return Load(sql, parameters);
        }

        /// <summary>Wraps a bare table name; a name with a schema or already wrapped stays as given.</summary>
        protected string WrapTableName(string tableName)
        {
            // Names containing a dot, or starting or ending with a bracket, double quote or
            // backtick, are left as given: dbo.Users and [Users] stay unchanged, while Users goes
            // through Wrap.
            if (string.IsNullOrEmpty(tableName) || tableName.Contains(".") || tableName != tableName.Trim('[', ']', '"', '`'))
                return tableName;
            return Wrap(tableName);
        }

        /// <summary>
        /// SELECT * with the provider's way of limiting rows: TOP, LIMIT or a row number condition.
        /// </summary>
        protected virtual string BuildTopRecordsSql(string tableName, string whereClause, string orderByClause, int maxRecords)
        {
            var sql = new StringBuilder();
            sql.Append("SELECT ");
            // The row limit lands in one of three places, depending on the interfaces the subclass
            // implements: a clause right after SELECT, an extra WHERE condition, or a clause at
            // the very end. A provider implementing none of them gets no limit, and maxRecords is
            // ignored.
            if (this is ITopProvider)
                sql.Append(((ITopProvider)this).GetTopClause(maxRecords)).Append(" ");
            sql.Append("*");
            sql.AppendFormat("\r\nFROM {0}", tableName);
            string where = Common.WhereClause(whereClause);
            if (this is IRowNumberProvider)
            {
                // The row-number condition is joined to any existing where text with AND, or
                // becomes the whole WHERE when there was none.
                string rowNumber = ((IRowNumberProvider)this).GetRowNumberClause(maxRecords);
                where = string.IsNullOrEmpty(where) ? "WHERE " + rowNumber : where + " AND " + rowNumber;
            }
            if (where.Length > 0)
                sql.AppendFormat("\r\n{0}", where);
            if (!string.IsNullOrEmpty(orderByClause))
                sql.AppendFormat("\r\n{0}", orderByClause);
            if (this is ILimitProvider)
                sql.AppendFormat("\r\n{0}", ((ILimitProvider)this).GetLimitClause(maxRecords));
            return sql.ToString();
        }

        public virtual List<Dictionary<string, object>> LoadPage(PagingParameters pagingParameters)
        {
            string sql;
            // A provider's own paging SQL takes precedence over the LIMIT/OFFSET form; either way,
            // the parameters in PagingParameters are bound to the result.
            if (this is IPagingProvider)
                sql = ((IPagingProvider)this).GetPagingSql(pagingParameters);
            else
                sql = GetPagingSql(pagingParameters);
            return Load(sql, pagingParameters.Parameters);
        }

        /// <summary>LIMIT/OFFSET paging, used where the provider has no paging of its own.</summary>
        public virtual string GetPagingSql(PagingParameters pagingParameters)
        {
            var sql = new StringBuilder();
            // The table name, where text and order-by text are inserted verbatim, so WhereClause
            // and OrderByClause must already include their keywords.
            sql.AppendFormat("SELECT * FROM {0}", pagingParameters.TableName);
            if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
                sql.AppendFormat("\r\n{0}", pagingParameters.WhereClause);
            if (!string.IsNullOrEmpty(pagingParameters.OrderByClause))
                sql.AppendFormat("\r\n{0}", pagingParameters.OrderByClause);
            // Page numbers start at 1, and 0 or a negative number counts as 1: PageNumber 3 with
            // PageSize 20 gives LIMIT 20 OFFSET 40, and PageNumber 0 gives OFFSET 0.
            sql.AppendFormat("\r\nLIMIT {0} OFFSET {1}", pagingParameters.PageSize, (Math.Max(pagingParameters.PageNumber, 1) - 1) * pagingParameters.PageSize);
            return sql.ToString();
        }

        #endregion

        #region Schema

        /// <summary>[name]; a name that is empty or already holds a bracket is returned as it is.</summary>
        public virtual string Wrap(string tableNameOrFieldName)
        {
            // Only an opening bracket counts as already wrapped: Order becomes [Order], [Order]
            // stays as it is, and null or empty text is returned unchanged.
            if (string.IsNullOrEmpty(tableNameOrFieldName) || tableNameOrFieldName.Contains("["))
                return tableNameOrFieldName;
            return "[" + tableNameOrFieldName + "]";
        }

        public abstract bool TableExists(string tableName);

        public abstract DateTime GetDatabaseServerDate();

        public abstract List<string> GetDatabases();

        public abstract List<Table> GetDatabaseTables();

        public abstract bool DatabaseExists(string databaseName);

        public abstract void CreateDatabase(string databaseName);

        public abstract void ChangeDatabase(string databaseName);

        public abstract List<ForeignKeyConstraint> GetAllForeignKeyConstraints();

        public abstract DbType GetDbType(string tableName, string fieldName, string typeString);

        public abstract Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable);

        public abstract string GetServerNameFromConnectionString();

        public abstract string GetDatabaseNameFromConnectionString();

        /// <summary>The connection string pointed at another database of the same server.</summary>
        public abstract string BuildDatabaseSpecificConnectionString(string databaseName);

        protected virtual List<string> GetPrimaryKeyColumnsForTable(string tableName)
        {
            // Opens the shared connection because PrimaryKeyHelper reads the key columns through
            // it.
            OpenConnection();
            return PrimaryKeyHelper.GetPrimaryKeyColumnsForTable(Connection, tableName);
        }

        /// <summary>Marks the key fields of tables read from the database.</summary>
        protected void MarkPrimaryKeys(List<Table> tables)
        {
            // Runs one key lookup per table, through the virtual GetPrimaryKeyColumnsForTable,
            // which a subclass can override to supply its own lookup.
            foreach (Table table in tables)
            {
                PrimaryKeyHelper.SetPrimaryKeyBySchema(table, GetPrimaryKeyColumnsForTable(table.TableName));
            }
        }

        public void MarkPrimaryKey(Table table)
        {
            MarkPrimaryKeys(new List<Table> { table });
        }

        /// <summary>Points the child columns of each foreign key at their parent table.</summary>
        protected void MarkForeignKeys(List<Table> tables)
        {
            // Loads every constraint of the database once and matches table, parent and column
            // names without regard to case. Constraints whose table, parent table or child column
            // is missing from the list are skipped, and when two constraints name the same child
            // column, the later one wins.
            foreach (ForeignKeyConstraint constraint in GetAllForeignKeyConstraints())
            {
                Table table = tables.FirstOrDefault(o => string.Equals(o.TableName, constraint.TableName, StringComparison.OrdinalIgnoreCase));
                Table parent = tables.FirstOrDefault(o => string.Equals(o.TableName, constraint.ParentTableName, StringComparison.OrdinalIgnoreCase));
                if (table == null || parent == null)
                    continue;
                Field field = table.Fields.FirstOrDefault(o => string.Equals(o.ColumnName, constraint.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (field == null)
                    continue;
                field.ForeignKeyTable = parent;
                field.ForeignKeyUpdateAction = constraint.UpdateAction;
                field.ForeignKeyDeleteAction = constraint.DeleteAction;
            }
        }

        public virtual bool ForeignKeyExists(string tableName, string columnName, string parentTableName, string parentColumnName)
        {
            // Fetches all constraints on every call and requires all four names to match, ignoring
            // case.
            return GetAllForeignKeyConstraints().Any(o =>
                string.Equals(o.TableName, tableName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(o.ColumnName, columnName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(o.ParentTableName, parentTableName, StringComparison.OrdinalIgnoreCase)
                && string.Equals(o.ParentColumnName, parentColumnName, StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>A foreign key action from its SQL text (CASCADE, SET NULL, ...).</summary>
        protected static ForeignKeyAction GetAction(string rule)
        {
            // Null becomes empty text and underscores become spaces, so set_null, SET NULL and "
            // cascade " are all recognised; anything else, including RESTRICT or empty text, maps
            // to NoAction.
            switch ((rule ?? string.Empty).Trim().ToUpper().Replace("_", " "))
            {
                case "CASCADE":
                    return ForeignKeyAction.Cascade;
                case "SET NULL":
                    return ForeignKeyAction.SetNull;
                case "SET DEFAULT":
                    return ForeignKeyAction.SetDefault;
                default:
                    return ForeignKeyAction.NoAction;
            }
        }

        #endregion

        #region Types

        public abstract string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText);

        public virtual DbType GetDbTypeForClrType(Type type)
        {
            // A plain enum maps as its underlying type, and a nullable is unwrapped, including a
            // nullable enum: int? gives Int32, and a nullable byte-based enum gives Byte.
            if (type.IsEnum)
                type = Enum.GetUnderlyingType(type);
            Type underlying = Nullable.GetUnderlyingType(type);
            if (underlying != null)
                type = underlying.IsEnum ? Enum.GetUnderlyingType(underlying) : underlying;
            // Types are matched on their simple name, so char[] (named Char[]) maps to String and
            // TimeSpan to DateTime, as SetParameter sends it; any other type, such as UInt32,
            // throws NotSupportedException.
            switch (type.Name)
            {
                case "Int64": return DbType.Int64;
                case "Char": return DbType.StringFixedLength;
                case "String": return DbType.String;
                case "Char[]": return DbType.String;
                case "DateTime": return DbType.DateTime;
                case "TimeSpan": return DbType.DateTime;
                case "Decimal": return DbType.Decimal;
                case "Double": return DbType.Double;
                case "Single": return DbType.Single;
                case "Int32": return DbType.Int32;
                case "Int16": return DbType.Int16;
                case "Byte[]": return DbType.Binary;
                case "Byte": return DbType.Byte;
                case "Boolean": return DbType.Boolean;
                case "Guid": return DbType.Guid;
                default:
                    throw new NotSupportedException(string.Format("ClrType {0} is not supported by this provider.", type));
            }
        }

        #endregion

        #region DDL

        public virtual List<string> GetCreateTableSql(Table table)
        {
            // Tables with composite keys and tables with no single primary key use the generic
            // builder below; only a table with exactly one primary key goes to the abstract
            // dialect-specific builder.
            if (table.HasCompositeKeys || table.PrimaryKey == null)
                return GetCreateTableSqlWithCompositeKey(table);
            return GetCreateTableSqlWithPrimaryKey(table);
        }

        public abstract List<string> GetCreateTableSqlWithPrimaryKey(Table table);

        public virtual List<string> GetCreateTableSqlWithCompositeKey(Table table)
        {
            // A repeated column name is skipped, compared case-sensitively, and a comma with a
            // line break precedes every column but the first. For fields A and B forming a
            // composite key on table T, the output is the two column definitions, then CONSTRAINT
            // PK_T PRIMARY KEY (A,B), then any constraints, then the closing parenthesis and
            // semicolon, returned as a single statement.
            var alreadyAdded = new List<string>();
            var sb = new StringBuilder();
            sb.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
            foreach (Field field in table.Fields)
            {
                if (alreadyAdded.Contains(field.ColumnName))
                    continue;
                if (alreadyAdded.Count > 0)
                    sb.AppendLine(",");
                alreadyAdded.Add(field.ColumnName);
                sb.Append(GetColumnDefinitionSql(field, true));
            }
            if (table.HasCompositeKeys)
            {
                sb.AppendLine(",");
                // Key column names in the constraint are written unwrapped, exactly as stored on
                // the fields.
                sb.AppendFormat("CONSTRAINT PK_{0} PRIMARY KEY (", table.TableName);
                sb.Append(string.Join(",", table.CompositeKeys.Select(o => o.ColumnName)));
                sb.Append(")");
            }
            // AddConstraints starts each entry with its own comma, so it can follow the last
            // column or the key constraint directly.
            AddConstraints(sb, table);
            sb.AppendLine(");");
            return new List<string> { sb.ToString() };
        }

        public abstract string GetColumnDefinitionSql(Field column, bool outputNullClause);

        public virtual string GetAddColumnSql(Table table, Field column)
        {
            // Emits one ALTER TABLE ... ADD statement for a single column, built without the null
            // clause that CREATE TABLE columns get.
            return string.Format("ALTER TABLE {0} ADD {1};", table.GetFullTableName(this), GetColumnDefinitionSql(column, false));
        }

        /// <summary>The column definitions of every field but the key, one a line; a column is written once.</summary>
        protected void AddOtherFieldsThanPrimaryKey(StringBuilder sqlBuilder, Table table)
        {
            // Seeding the list with the key column keeps that column from being written again. In
            // both the keyed and unkeyed cases, the first column written here gets no leading
            // comma and each later one does, so a caller that has already written the key
            // definition must add the separator after it.
            var written = new List<string>();
            if (table.PrimaryKey != null)
                written.Add(table.PrimaryKey.ColumnName);
            foreach (Field field in table.Fields)
            {
                if (written.Contains(field.ColumnName))
                    continue;
                if (written.Count > 1 || (written.Count == 1 && table.PrimaryKey == null))
                    sqlBuilder.AppendLine(",");
                written.Add(field.ColumnName);
                sqlBuilder.Append(GetColumnDefinitionSql(field, true));
            }
        }

        /// <summary>Unique constraints, then the foreign keys.</summary>
        protected virtual void AddConstraints(StringBuilder sqlBuilder, Table table)
        {
            foreach (Field column in table.Fields)
            {
                // Key and composite-key columns are already covered by the primary key, so only
                // other columns flagged Unique get a named constraint UQ_<table>_<column>.
                if (!column.IsPrimaryKey && !column.IsCompositeKey && column.Unique)
                {
                    sqlBuilder.AppendLine(",");
                    sqlBuilder.AppendFormat("CONSTRAINT UQ_{0}_{1} UNIQUE({1})", table.TableName, column.ColumnName);
                }
            }
            AddForeignKeyConstraints(sqlBuilder, table);
        }

        protected virtual void AddForeignKeyConstraints(StringBuilder sqlBuilder, Table table)
        {
            foreach (Field f in table.Fields)
            {
                // A parent table with a single PrimaryKey is required, because the reference
                // always points at that column; key columns of this table and fields without a
                // parent table are skipped.
                if (f.IsPrimaryKey || f.ForeignKeyTable == null || f.ForeignKeyTable.PrimaryKey == null)
                    continue;
                sqlBuilder.AppendLine(",");
                sqlBuilder.AppendFormat("FOREIGN KEY ({0}) REFERENCES {1} ({2})", f.ColumnName, f.ForeignKeyTable.GetFullTableName(this), f.ForeignKeyTable.PrimaryKey.ColumnName);
                // An unset action or NoAction writes no clause, leaving the database's default
                // behaviour.
                if (f.ForeignKeyUpdateAction != null && f.ForeignKeyUpdateAction != ForeignKeyAction.NoAction)
                    sqlBuilder.Append(" ON UPDATE " + ActionSql(f.ForeignKeyUpdateAction.Value));
                if (f.ForeignKeyDeleteAction != null && f.ForeignKeyDeleteAction != ForeignKeyAction.NoAction)
                    sqlBuilder.Append(" ON DELETE " + ActionSql(f.ForeignKeyDeleteAction.Value));
            }
        }

        private static string ActionSql(ForeignKeyAction action)
        {
            switch (action)
            {
                case ForeignKeyAction.Cascade: return "CASCADE";
                case ForeignKeyAction.SetNull: return "SET NULL";
                case ForeignKeyAction.SetDefault: return "SET DEFAULT";
                default: return "NO ACTION";
            }
        }

        /// <summary>True while a script of several statements is generated (GetCreateTablesSql).</summary>
        protected bool IsBatchMode { get; private set; }

        /// <summary>A new connection of the driver with the provider's connection string, not opened.</summary>
        protected IDbConnection CreateConnection()
        {
            // The returned connection is separate from the shared one: it is not tracked, opened
            // or disposed here, so the caller owns it.
            IDbConnection connection = _factory.CreateConnection();
            connection.ConnectionString = ConnectionString;
            return connection;
        }

        public virtual string GetCreateTablesSql(IEnumerable<Table> tables)
        {
            // The flag is set for the whole of script generation and cleared in finally, even when
            // a table's SQL throws, so provider code reached from GetCreateTableSql can tell a
            // script apart from a single statement.
            IsBatchMode = true;
            try
            {
                return GetCreateTablesSqlBatch(tables);
            }
            finally
            {
                IsBatchMode = false;
            }
        }

        private string GetCreateTablesSqlBatch(IEnumerable<Table> tables)
        {
            var sb = new StringBuilder();
            sb.Append(GetStartBatchSql());
            // When SupportComments is true, each table is headed by a three-line comment block,
            // then every statement GetCreateTableSql returns, one per line; the whole script sits
            // between the start and end batch text, both empty by default.
            foreach (Table table in tables)
            {
                if (SupportComments)
                {
                    sb.AppendLine(GetCommentSeparatorLine());
                    sb.AppendLine(GetCommentLine("Table " + table.TableName));
                    sb.AppendLine(GetCommentSeparatorLine());
                }
                foreach (string sql in GetCreateTableSql(table))
                    sb.AppendLine(sql);
            }
            sb.Append(GetEndBatchSql());
            return sb.ToString();
        }

        public virtual string GetUpdateTablesSql(IEnumerable<Table> newTables, IDictionary<Table, IEnumerable<Field>> newColumns)
        {
            var sb = new StringBuilder();
            // New tables come first, as a full batch with its own start and end text, and the
            // added columns follow that batch as plain ALTER TABLE statements.
            sb.Append(GetCreateTablesSql(newTables));
            foreach (KeyValuePair<Table, IEnumerable<Field>> pair in newColumns)
            {
                foreach (Field field in pair.Value)
                    sb.AppendLine(GetAddColumnSql(pair.Key, field));
            }
            return sb.ToString();
        }

        protected virtual string GetStartBatchSql()
        {
            return string.Empty;
        }

        protected virtual string GetEndBatchSql()
        {
            return string.Empty;
        }

        public virtual string GetCommentSeparatorLine()
        {
            return "-- " + new string('-', 70);
        }

        public virtual string GetCommentLine(string comment)
        {
            return "-- " + comment;
        }

        public abstract string GetDropTableSql(string tableName);

        public abstract string GetTruncateSql(string tableName);

        public virtual long DropTable(string tableName)
        {
            // The name is wrapped before the dialect builder sees it, and the driver's
            // affected-row count is returned widened to long.
            return ExecuteNonQuery(GetDropTableSql(WrapTableName(tableName)));
        }

        public virtual long TruncateTable(string tableName)
        {
            return ExecuteNonQuery(GetTruncateSql(WrapTableName(tableName)));
        }

        public abstract string GetCreateSequenceSql(string tableName);

        public abstract string GetCreateTriggerSql(string tableName);

        public abstract string GetDropSequenceSql(string tableName);

        public abstract string GetDropTriggerSql(string tableName);

        #endregion
    }
}

namespace KellermanSoftware.NetDataAccessLayer
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text;
    using System.Xml.Linq;
    using KellermanSoftware.Common;

    /// <summary>
    /// Basic built in support for table CRUD operations
    /// </summary>
    public class TableCrud : ITableCrud
    {
        public TableCrud(IDatabaseProvider provider, IIdentity identity, IAutoMap mapper) 
        {
            Provider = provider;
            Mapper = mapper;
            Identity = identity;
        }

        private IIdentity Identity { get; set; }

        private IAutoMap Mapper { get; set; }

        private IDatabaseProvider Provider { get; set; }

        /// <summary>
        /// Delete a record from a table
        /// </summary>
        /// <param name="tableName">Name of the table to delete from</param>
        /// <param name="parameters">The primary key(s) for the record to delete. Remember, prepend @ to each parameter name.</param>
        /// <returns>Records effected</returns>
        public int Delete(string tableName, Dictionary<string, object> parameters)
        {
            string sql = String.Empty;

            // This call is outside the try, so a failure to open is not wrapped in a SqlException.
            Provider.OpenConnection();

            try
            {
                // Deleting with no conditions is rejected before any SQL is built.
                if (parameters.Count == 0)
                {
                    throw new ArgumentException("No parameters for Delete");
                }

                string parms = Common.ParametersToWhereClause(this.Provider, parameters);

                sql = "DELETE FROM " + Provider.Wrap(tableName) + "\r\n" + parms; ;

                return Provider.ExecuteNonQuery(sql, parameters);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
            }
        }

        /// <summary>
        /// Delete a record by its Primary Key
        /// </summary>
        public int Delete(string tableName, string primaryKey, object entity)
        {
            string sql = String.Empty;

            Dictionary<string, object> parms = new Dictionary<string, object>();

            Provider.OpenConnection();

            try
            {
                // The parameter name keeps any spaces from primaryKey, while the SQL text drops
                // them. Both match only when the key name has no spaces.
                parms.Add(this.Provider.ParameterPrefix + primaryKey, entity);

                sql = "DELETE FROM " + Provider.Wrap(tableName) + "\r\nWHERE " + Provider.Wrap(primaryKey) + " = " + this.Provider.ParameterPrefix + primaryKey.Replace(" ", String.Empty);

                return this.Provider.ExecuteNonQuery(sql, parms);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parms };
            }
        }

        /// <summary>
        /// Find a record by a column value
        /// </summary>
        public List<Dictionary<string, object>> Load(string tableName, string columnName, object columnValue)
        {
            string sql = String.Empty;

            Dictionary<string, object> parms = new Dictionary<string, object>();

            Provider.OpenConnection();

            try
            {
                // The parameter is stored without the prefix, although the SQL refers to it as
                // prefix plus column name.
                parms.Add(columnName, columnValue);

                sql = String.Format("SELECT * FROM {0}\r\nWHERE {1} = {2}{3}", Provider.Wrap(tableName), Provider.Wrap(columnName), this.Provider.ParameterPrefix, columnName) ;
                return this.Provider.Load(sql, parms);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parms };
            }
        }

        /// <summary>
        /// Update a record in a table with composite keys
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="parameters">Columns and values to set</param>
        /// <param name="compositeKeys">The composite keys for the table to use as key values to locate the row</param>
        /// <returns>Rows Effected</returns>
        public int Update(string tableName, Dictionary<string, object> parameters, Dictionary<string, object> compositeKeys)
        {
            string sql = String.Empty;

            Provider.OpenConnection();

            try
            {
                parameters = Common.CleanParameters(parameters, this.Provider.ParameterPrefix);
                compositeKeys = Common.CleanParameters(compositeKeys, this.Provider.ParameterPrefix);

                StringBuilder sb = new StringBuilder(4096);
                StringBuilder sbValues = new StringBuilder(4096);
                sb.AppendFormat("UPDATE {0}\r\nSET \r\n", Provider.Wrap(tableName));

                //Add the remaining parameters to the SET clause
                foreach (string key in parameters.Keys)
                {
                    string name = key;
                    if (name.StartsWith(this.Provider.ParameterPrefix))
                    {
                        // Only one character is stripped, so this assumes ParameterPrefix is one
                        // character long.
                        name = name.Substring(1);
                    }

                    // The wrapped column name keeps its spaces, but the parameter name drops them.
                    // For example, "First Name" gives the wrapped column First Name and the
                    // parameter @FirstName.
                    sbValues.AppendFormat("\t{0} = {1}{2},\r\n", Provider.Wrap(name), this.Provider.ParameterPrefix, name.Replace(" ", string.Empty));
                }

                //Finish the SET clause
                sb.Append(sbValues.ToString().TakeOffEnd(",\r\n"));
                sb.Append("\r\n");

                //Add the composite keys to the WHERE clause
                string parms = Common.ParametersToWhereClause(this.Provider, compositeKeys);
                sb.Append(parms);

                sql = sb.ToString();

                return Provider.ExecuteNonQuery(sql, CombineParms(parameters, compositeKeys));
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Only the SET parameters are attached here, not the composite keys.
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
            }

        }

        /// <summary>
        /// Update a record in a table with a standard primary key
        /// </summary>
        /// <param name="tableName">Name of the table</param>
        /// <param name="primaryKey">Name of the primary key</param>
        /// <param name="primaryKeyValue">Primary key value</param>
        /// <param name="parameters">Columns and values to set</param>
        /// <returns>Rows Effected</returns>
        public int Update(string tableName, string primaryKey, object primaryKeyValue, Dictionary<string, object> parameters)
        {
            string sql = String.Empty;

            Provider.OpenConnection();

            try
            {
                parameters = Common.CleanParameters(parameters, this.Provider.ParameterPrefix);

                StringBuilder sb = new StringBuilder(4096);
                StringBuilder sbValues = new StringBuilder(4096);
                sb.AppendFormat("UPDATE {0}\r\nSET \r\n", Provider.Wrap(tableName));

                //Add the remaining parameters to the SET clause
                foreach (string key in parameters.Keys)
                {
                    string name = key;
                    if (name.StartsWith(this.Provider.ParameterPrefix))
                    {
                        name = name.Substring(1);
                    }

                    sbValues.AppendFormat("\t{0} = {1}{2},\r\n", Provider.Wrap(name), this.Provider.ParameterPrefix, name.Replace(" ", string.Empty));
                }

                //Finish the SET clause
                sb.Append(sbValues.ToString().TakeOffEnd(",\r\n"));

                // Only one character is stripped, so this assumes ParameterPrefix is one character
                // long.
                if (primaryKey.StartsWith(this.Provider.ParameterPrefix))
                {
                    primaryKey = primaryKey.Substring(1);
                }

                sb.AppendFormat("\r\nWHERE {0} = {1}{2}\r\n", Provider.Wrap(primaryKey), this.Provider.ParameterPrefix, primaryKey.Replace(" ", string.Empty));
                // The key is added after the SET clause is built, so it appears only in WHERE.
                // Dictionary.Add throws if the parameters already hold an entry under this key
                // name, and that error is wrapped below.
                parameters.Add(primaryKey, primaryKeyValue);

                sql = sb.ToString();

                return Provider.ExecuteNonQuery(sql, parameters);
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
            }

        }

        /// <summary>
        /// Insert a row not by a mapped object (Table) but by a table name
        /// </summary>
        /// <param name="tableName">Name of the table to insert into</param>
        /// <param name="parameters">Key value pairs for values. The key is the field name and the value is the value to be inserted.</param>
        /// <returns>The last inserted primary key</returns>
        public object Insert(string tableName, Dictionary<string, object> parameters)
        {                        
           // The table name is resolved to its mapped Table so that the key type and key column
           // are known for key generation.
           Table table = Mapper.GetTableNameMap(tableName);

           return Insert(table, parameters);
        }

        /// <summary>
        /// Insert a row into a mapped table
        /// </summary>
        /// <param name="table">Table that is being inserted into</param>
        /// <param name="parameters">Key value pairs for values. The key is the field name and the value is the value to be inserted.</param>
        /// <returns>The last inserted primary key</returns>
        public object Insert(Table table, Dictionary<string, object> parameters)
        {            
            Provider.OpenConnection();

            StringBuilder sqlBuilder = new StringBuilder(4096);
            string sql = string.Empty;

            try
            {
                parameters = Common.CleanParameters(parameters, this.Provider.ParameterPrefix);

                StringBuilder sbFields = new StringBuilder(4096);
                StringBuilder sbValues = new StringBuilder(4096);

                sqlBuilder.AppendFormat("INSERT INTO {0}\r\n", table.GetFullTableName(Provider));

                //Will check if we need to set a primary key
                BeginTransaction();
                // BeginTransaction has already run just above, so the BeginTransaction calls
                // inside SetPrimaryKeyIfRequired find the provider in a transaction and do
                // nothing. Reading the current maximum key and inserting the new row therefore
                // happen in one transaction.
                SetPrimaryKeyIfRequired(table, parameters);
               
                //Build the fields and values
                foreach (string key in parameters.Keys)
                {
                    string name = key;
                    if (name.StartsWith(this.Provider.ParameterPrefix))
                    {
                        name = name.Substring(1);
                    }

                    sbFields.AppendFormat("    {0},\r\n", Provider.Wrap(name));
                    // The parameter name has its spaces removed, while the field list above keeps
                    // the wrapped name with spaces.
                    sbValues.AppendFormat("    {0}{1},\r\n", this.Provider.ParameterPrefix, name.Replace(" ", string.Empty));
                }

                sqlBuilder.Append("(\r\n");
                sqlBuilder.Append(sbFields.ToString().TakeOffEnd(",\r\n"));                
                sqlBuilder.Append(")\r\n");

                sqlBuilder.Append("VALUES (\r\n");
                sqlBuilder.Append(sbValues.ToString().TakeOffEnd(",\r\n"));
                sqlBuilder.Append(")\r\n");

                sql = sqlBuilder.ToString();

                object result = InsertAndGetIdentity(sql, parameters, table);

                // The commit comes after the key is read back, so Increment and Sequence key reads
                // see the committed row only inside this transaction.
                CommitTransaction();

                return result;
            }
            catch (SqlException)
            {
                // Rollback happens only if this call began the transaction, and the original
                // exception is rethrown.
                RollbackTransaction();

                throw;
            }
            catch (Exception ex)
            {
                RollbackTransaction();

                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
            }
        }

        /// <summary>
        /// Insert a row and return the ID (or null if composite)
        /// </summary>               
        private object InsertAndGetIdentity(string sql, Dictionary<string, object> parameters, Table table)
        {
            object nextKey = null;
            
            try
            {
                // When the table has composite keys, no key is read back and the method returns
                // null.
                if (table.CompositeKeys.Count > 0)
                {
                    //We don't want to return anything if composite implemented, so no matter what the primary key 
                    //type is, just execute the query
                    Provider.ExecuteNonQuery(sql, parameters);
                }
                else
                {
                    string parmKey = String.Format("{0}{1}", Provider.ParameterPrefix, table.PrimaryKey.ColumnName);

                    switch (table.PrimaryKey.KeyType)
                    {
                        case KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Assign:
                        case KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Guid:
                            //If we assign the primary key or use a guid then it already exists in the parameter and no further work is required
                            //We are not expecting anything to be returned from this                            
                            Provider.ExecuteNonQuery(sql, parameters);

                            //Just like an identity, we need to return what was passed in
                            nextKey = parameters[parmKey];
                            break;

                        case KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Identity:
                            Provider.ExecuteNonQuery(sql, parameters);
                                                        
                            //We need to get the identity
                            nextKey = Identity.GetIdentity(table.GetFullTableName(Provider));
                            break;

                        case KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Increment:
                            Provider.ExecuteNonQuery(sql, parameters);

                            //Get the new next primary key
                            nextKey = Provider.GetMaxPrimaryKey(table.GetFullTableName(Provider), table.PrimaryKey.ColumnName);
                            break;

                        case KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Sequence:
                            //Can not use parameters
                            sql = sql.Replace(parmKey, parameters[parmKey].cStr());
                            parameters.Remove(parmKey);
                            Provider.ExecuteNonQuery(sql, parameters);

                            //Get the new next primary key
                            nextKey = Provider.GetMaxPrimaryKey(table.GetFullTableName(Provider), table.PrimaryKey.ColumnName);
                            break;

                        default:
                            // An unhandled key type ends up as a SqlException, and the Insert that
                            // called this method rolls back.
                            throw new NotSupportedException("Primary Key Type not supported: " + table.PrimaryKey.KeyType.ToString());
                    }
                }

                return nextKey;
            }
            catch (SqlException)
            {
                throw;
            }
            catch (Exception ex)
            {
                throw new SqlException(ex.Message, ex) { Sql = sql, Parameters = parameters };
            }
        }
        
        /// <summary>
        /// Determine if we need to set the primary key because it is a sync provider and begin a transaction
        /// </summary>
        private void SetPrimaryKeyIfRequired(Table table, Dictionary<string, object> parameters)
        {
            // Composite-key tables skip key generation entirely, so their key values must already
            // be in the parameters.
            if (table.CompositeKeys.Count > 0)
            {
                //Identity not supported on insert, must use composite keys
                return;
            }

            // A null key is rejected here with a plain Exception, which Insert wraps in a
            // SqlException after rolling back.
            if (table.PrimaryKey == null)
            {
                throw new Exception("Primary key is null for " + table.ClassName);
            }

            var pk = table.PrimaryKey.KeyType;
            var pkField = Provider.ParameterPrefix + table.PrimaryKey.ColumnName;

            //Get the primary key for this row, can start at higher than 1
            if (pk == KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Increment)
            {
                //Start a transaction
                BeginTransaction();

                //Get the new next primary key
                long nextKey = Provider.GetMaxPrimaryKey(table.GetFullTableName(Provider), table.PrimaryKey.ColumnName) + 1;
                // Increment keys are the current maximum plus one, read inside the insert's
                // transaction. For example, if the maximum is 41, the row is inserted with 42, and
                // the GetMaxPrimaryKey call after the insert returns 42 as the new key.
                parameters[pkField] = nextKey;
                return;
            }

            //Only get the next sync-able primary key if attribute tag is set
            if (pk == KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Sequence)
            {
                //Start a transaction
                BeginTransaction();

                parameters[pkField] = table.PrimaryKey.Sequence;
                
                return;
            }

            //Only get the next GUID if attribute tag is set
            if (pk == KellermanSoftware.NetDataAccessLayer.Attributes.PrimaryKeyType.Guid)
            {
                //If the user implemented the GUID, we don't want to override it
                if (!parameters.ContainsKey(pkField) || parameters[pkField].cGuid() == Guid.Empty)
                {
                    parameters[pkField] = Guid.NewGuid();
                }
            }
        }

        /// <summary>
        /// Combine two parameter collections
        /// </summary>
        private Dictionary<string, object> CombineParms(Dictionary<string, object> parms1, Dictionary<string, object> parms2)
        {
            Dictionary<string, object> dic = new Dictionary<string, object>();

            // When both collections have the same key, the entry from parms1 is kept. In Update, a
            // SET value therefore wins over a composite key value of the same name.
            foreach (string key in parms1.Keys)
            {
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, parms1[key]);
                }
            }

            foreach (string key in parms2.Keys)
            {
                if (!dic.ContainsKey(key))
                {
                    dic.Add(key, parms2[key]);
                }
            }

            return dic;
        }
       
        /// <summary>
        /// This is true only while this instance owns the open transaction. Commit and Rollback act
        /// only when it is set, so a transaction begun by the caller is never ended here. The flag
        /// is cleared before the provider call, so a failed commit does not leave it set.
        /// </summary>
        bool _internalTransaction = false;

        /// <summary>
        /// Begin a transaction if we are not in one already
        /// </summary>        
        private void BeginTransaction()
        {
            // If a transaction is already open, it is joined instead of nested, and the flag stays
            // false.
            if (!Provider.IsInTransaction)
            {
                _internalTransaction = true;

                Provider.BeginTransaction();
            }
        }

        /// <summary>
        /// Commit a transaction that we started
        /// </summary>        
        private void CommitTransaction()
        {
            if (_internalTransaction)
            {
                _internalTransaction = false;

                if (Provider.IsInTransaction)
                {
                    Provider.CommitTransaction();
                }
            }
        }

        /// <summary>
        /// Rollback a transaction that we started
        /// </summary>
        private void RollbackTransaction()
        {
            if (_internalTransaction)
            {
                _internalTransaction = false;

                if (Provider.IsInTransaction)
                {
                    Provider.RollbackTransaction();
                }
            }
        }

    }
}

/*
 * Gives one object for every database task: plain SQL, stored procedures, table and object CRUD,
 * schema, DDL, code generation, transactions and logging. The constructor builds an AutoMap and
 * hands it to a TableCrud and an ObjectCrud, and most methods forward to these or to the provider.
 * Capabilities the provider lacks, such as identity and stored procedures, are replaced by Null
 * implementations so the fields are never null. A static field holds the session helper, which is
 * the first one created unless it is set. Transactions keep a nesting count and a rollback flag,
 * and logging keeps the stream it gives the provider.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// The entry class of the library: runs SQL, table and object CRUD, schema and DDL through a
    /// database provider. Parameters given as a sequence are name/value pairs: name, value, name, value...
    /// </summary>
    public class DataHelper : IDataHelper, IDisposable
    {
        /// <summary>
        /// This field is shared by every DataHelper in the AppDomain. It is only filled by the
        /// first constructor or the setter, and it is cleared by Dispose only when it still points
        /// to the instance being disposed.
        /// </summary>
        private static IDataHelper _session;
        private readonly IIdentity _identity;
        /// <summary>
        /// When the provider does not implement the interface, the Null implementation takes every
        /// stored procedure call.
        /// </summary>
        private readonly IStoredProcedureProvider _sprocs;
        private readonly TableCrud _tableCrud;
        private readonly ObjectCrud _objectCrud;
        private readonly AutoMap _mapper;
        /// <summary>
        /// This counts the BeginTransaction levels that are open through this helper. Zero means
        /// none are open. One means the provider transaction is open and no level is nested in it.
        /// </summary>
        private int _transactionNesting;
        /// <summary>
        /// An inner RollbackTransaction sets this flag. The outermost CommitTransaction reads it
        /// and rolls back instead of committing.
        /// </summary>
        private bool _rollbackOnly;
        private Stream _logStream;
        /// <summary>
        /// This is true only for a file stream this class opened. DisableLogging disposes the
        /// stream only then, so a MemoryStream the caller passed in stays open.
        /// </summary>
        private bool _ownsLogStream;

        public DataHelper(BaseDatabaseProvider provider)
        {
            Provider = provider;
            _identity = provider as IIdentity ?? new NullIdentity();
            _sprocs = provider as IStoredProcedureProvider ?? new NullStoredProcedureProvider();
            // The order matters: the mapper comes first because both CRUD objects take it, and
            // TableCrud comes before ObjectCrud because ObjectCrud uses it.
            _mapper = new AutoMap(provider);
            _tableCrud = new TableCrud(provider, _identity, _mapper);
            _objectCrud = new ObjectCrud(provider, _mapper, _tableCrud, _sprocs);
            NestedTransactions = true;
            // Later helpers do not replace an existing session, so Session keeps the first one
            // until it is set or that helper is disposed.
            if (_session == null)
                _session = this;
        }

        public DataHelper(BaseDatabaseProvider provider, string connectionString) : this(provider)
        {
            // The chained constructor has already set Provider by now, so the connection string is
            // stored on the provider itself.
            ConnectionString = connectionString;
        }

        /// <summary>The helper of the current session: the one set here, else the first one created and not disposed.</summary>
        public static IDataHelper Session
        {
            get { return _session; }
            set { _session = value; }
        }

        /// <summary>
        /// Unlike the Session getter, which returns null when no session exists, this method
        /// throws.
        /// </summary>
        public static IDataHelper SessionFactory()
        {
            if (_session == null)
                throw new InvalidOperationException("No DataHelper has been created for the session");
            return _session;
        }

        #region Properties

        public BaseDatabaseProvider Provider { get; private set; }

        /// <summary>
        /// The hooks live on ObjectCrud, so what is set here affects every object load and save it
        /// runs.
        /// </summary>
        public IRecordHook AfterRead { get { return _objectCrud.AfterRead; } set { _objectCrud.AfterRead = value; } }
        public IRecordHook BeforeInsert { get { return _objectCrud.BeforeInsert; } set { _objectCrud.BeforeInsert = value; } }
        public IRecordHook BeforeUpdate { get { return _objectCrud.BeforeUpdate; } set { _objectCrud.BeforeUpdate = value; } }
        public IRecordHook BeforeDelete { get { return _objectCrud.BeforeDelete; } set { _objectCrud.BeforeDelete = value; } }
        public IRecordHook AfterInsert { get { return _objectCrud.AfterInsert; } set { _objectCrud.AfterInsert = value; } }
        public IRecordHook AfterUpdate { get { return _objectCrud.AfterUpdate; } set { _objectCrud.AfterUpdate = value; } }
        public IRecordHook AfterDelete { get { return _objectCrud.AfterDelete; } set { _objectCrud.AfterDelete = value; } }

        public string ProviderName
        {
            get { return Provider.FriendlyProviderName; }
        }

        public int CurrentTransactionNesting
        {
            get { return _transactionNesting; }
        }

        /// <summary>With nested transactions an inner Begin/Commit joins the outer transaction.</summary>
        public bool NestedTransactions { get; set; }

        public string UserName
        {
            get { return _objectCrud.CurrentUser; }
            set { _objectCrud.CurrentUser = value; }
        }

        public string LicenseKey { get; set; }

        public IAutoMap Mapper
        {
            get { return _mapper; }
        }

        public bool SupportsIdentity
        {
            // This checks the provider rather than _identity, because _identity is never null.
            get { return Provider is IIdentity; }
        }

        public bool SupportsStoredProcedures
        {
            get { return Provider is IStoredProcedureProvider; }
        }

        public string ConnectionString
        {
            get { return Provider.ConnectionString; }
            set { Provider.ConnectionString = value; }
        }

        public bool SetDefaults
        {
            get { return _mapper.SetDefaults; }
            set { _mapper.SetDefaults = value; }
        }

        public bool FillInMaintenanceFields
        {
            get { return _mapper.FillInMaintenanceFields; }
            set { _mapper.FillInMaintenanceFields = value; }
        }

        public List<MaintenanceField> MaintenanceFields
        {
            get { return _mapper.MaintenanceFields; }
            set { _mapper.MaintenanceFields = value; }
        }

        public IDbConnection Connection
        {
            get { return Provider.Connection; }
            set { Provider.Connection = value; }
        }

        public bool IsInTransaction
        {
            get { return Provider.IsInTransaction; }
        }

        public bool IsConnectionOpen
        {
            get { return Provider.IsConnectionOpen; }
        }

        public IDbTransaction Transaction
        {
            get { return Provider.Transaction; }
        }

        public string ParameterPrefix
        {
            get { return Provider.ParameterPrefix; }
            set { Provider.ParameterPrefix = value; }
        }

        public bool IsFileBasedDatabase
        {
            get { return Provider.IsFileBasedDatabase; }
        }

        public override string ToString()
        {
            // It yields the friendly provider name, a colon and a space, and then the database
            // name, for example "Name: Sales".
            return Provider.FriendlyProviderName + ": " + Provider.DatabaseName;
        }

        #endregion

        #region Parameters

        /// <summary>Name/value pairs (name, value, name, value...) as a dictionary.</summary>
        private static Dictionary<string, object> ToDictionary(IEnumerable<object> nameValueParameters)
        {
            // A null sequence gives an empty dictionary, so the callers always pass the provider a
            // dictionary and never null.
            var parameters = new Dictionary<string, object>();
            if (nameValueParameters == null)
                return parameters;
            // The sequence is enumerated once here, so the pairs can then be read by index.
            object[] items = nameValueParameters.ToArray();
            // An odd count means a name has no value, so it is refused before anything runs. For
            // example, three items throw, while four make two entries.
            if (items.Length % 2 != 0)
                throw new ArgumentException("Parameters must be given as name and value pairs", "nameValueParameters");
            for (int i = 0; i < items.Length; i += 2)
                parameters.Add(Convert.ToString(items[i]), items[i + 1]);
            return parameters;
        }

        #endregion

        #region SQL

        /// <summary>
        /// The pair-sequence overloads turn their pairs into a dictionary first. The Dictionary
        /// overloads pass theirs on unchanged, null included.
        /// </summary>
        public void FillDataTable(DataTable dataTable, string sql, IEnumerable<object> nameValueParameters) { Provider.FillDataTable(dataTable, sql, ToDictionary(nameValueParameters)); }
        public void FillDataTable(DataTable dataTable, string sql) { Provider.FillDataTable(dataTable, sql); }
        public void FillDataTable(DataTable dataTable, string sql, Dictionary<string, object> parameters) { Provider.FillDataTable(dataTable, sql, parameters); }
        public DataTable GetDataTable(string sql, IEnumerable<object> nameValueParameters) { return Provider.GetDataTable(sql, ToDictionary(nameValueParameters)); }
        public DataTable GetDataTable(string sql, Dictionary<string, object> parameters) { return Provider.GetDataTable(sql, parameters); }
        public DataTable GetDataTable(string sql) { return Provider.GetDataTable(sql); }
        public int ExecuteNonQuery(string sql, IEnumerable<object> nameValueParameters) { return Provider.ExecuteNonQuery(sql, ToDictionary(nameValueParameters)); }
        public int ExecuteNonQuery(string sql) { return Provider.ExecuteNonQuery(sql); }
        public int ExecuteNonQuery(string sql, Dictionary<string, object> parameters) { return Provider.ExecuteNonQuery(sql, parameters); }
        public object ExecuteScalar(string sql, IEnumerable<object> nameValueParameters) { return Provider.ExecuteScalar(sql, ToDictionary(nameValueParameters)); }
        public object ExecuteScalar(string sql) { return Provider.ExecuteScalar(sql); }
        public object ExecuteScalar(string sql, Dictionary<string, object> parameters) { return Provider.ExecuteScalar(sql, parameters); }
        public List<Dictionary<string, object>> Load(string sql, IEnumerable<object> nameValueParameters) { return Provider.Load(sql, ToDictionary(nameValueParameters)); }
        public List<Dictionary<string, object>> Load(string sql) { return Provider.Load(sql); }
        public List<Dictionary<string, object>> Load(string sql, Dictionary<string, object> parameters) { return Provider.Load(sql, parameters); }
        public bool RecordExists(string sql) { return Provider.RecordExists(sql); }
        public bool RecordExists(string sql, Dictionary<string, object> parameters) { return Provider.RecordExists(sql, parameters); }

        public bool AnyRecordExists(string tableName)
        {
            // At most one row is read, so this works however large the table is.
            return Provider.LoadTop(tableName, 1).Count > 0;
        }

        public bool AnyRecordExists<T>() where T : class, new()
        {
            // This works the same way as the table version, but goes through the mapped table of
            // T.
            return _objectCrud.LoadTop<T>(1).Count > 0;
        }

        /// <summary>
        /// The table name is wrapped by the provider before use, while the key column name is
        /// passed as given.
        /// </summary>
        public long GetMaxPrimaryKey(string tableName, string primaryKey) { return Provider.GetMaxPrimaryKey(Provider.Wrap(tableName), primaryKey); }
        public DateTime GetDatabaseServerDate() { return Provider.GetDatabaseServerDate(); }
        /// <summary>
        /// When the provider has no identity support, these calls go to the Null implementation
        /// chosen in the constructor.
        /// </summary>
        public string GetIdentitySql(string tableName) { return _identity.GetIdentitySql(tableName); }
        public object GetIdentity(string tableName) { return _identity.GetIdentity(tableName); }

        #endregion

        #region Stored procedures

        /// <summary>
        /// All stored procedure calls go through _sprocs. With a provider lacking stored procedures
        /// they reach the Null implementation and not the provider.
        /// </summary>
        public object ExecuteScalarSproc(string storedProcedure, IEnumerable<object> nameValueParameters) { return _sprocs.ExecuteScalarSproc(storedProcedure, ToDictionary(nameValueParameters)); }
        public int ExecuteNonQuerySproc(string storedProcedure, IEnumerable<object> nameValueParameters) { return _sprocs.ExecuteNonQuerySproc(storedProcedure, ToDictionary(nameValueParameters)); }
        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure, IEnumerable<object> nameValueParameters) { return _sprocs.LoadFromSproc(storedProcedure, ToDictionary(nameValueParameters)); }
        public int ExecuteNonQuerySproc(string storedProcedure) { return _sprocs.ExecuteNonQuerySproc(storedProcedure); }
        public object ExecuteScalarSproc(string storedProcedure) { return _sprocs.ExecuteScalarSproc(storedProcedure); }
        public object ExecuteScalarSproc(string storedProcedure, Dictionary<string, object> parameters) { return _sprocs.ExecuteScalarSproc(storedProcedure, parameters); }
        /// <summary>
        /// Ready-made parameter objects are passed straight through and are not converted to a
        /// dictionary.
        /// </summary>
        public int ExecuteNonQuerySproc(string storedProcedure, List<IDbDataParameter> parameters) { return _sprocs.ExecuteNonQuerySproc(storedProcedure, parameters); }
        public int ExecuteNonQuerySproc(string storedProcedure, Dictionary<string, object> parameters) { return _sprocs.ExecuteNonQuerySproc(storedProcedure, parameters); }
        public bool StoredProcedureExists(string storedProcedureName) { return _sprocs.StoredProcedureExists(storedProcedureName); }
        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure) { return _sprocs.LoadFromSproc(storedProcedure); }
        public List<Dictionary<string, object>> LoadFromSproc(string storedProcedure, Dictionary<string, object> parameters) { return _sprocs.LoadFromSproc(storedProcedure, parameters); }
        /// <summary>
        /// This maps the procedure's rows onto objects of T through ObjectCrud, not through _sprocs
        /// directly.
        /// </summary>
        public List<T> LoadFromSproc<T>(string storedProcedureName, IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.LoadFromSproc<T>(storedProcedureName, ToDictionary(nameValueParameters)); }
        public List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.LoadFromSprocWithChildren<T>(storedProcedureName, ToDictionary(nameValueParameters)); }
        public List<T> LoadFromSproc<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.LoadFromSproc<T>(storedProcedureName, parameters); }
        public List<T> LoadFromSproc<T>(string storedProcedureName) where T : class, new() { return _objectCrud.LoadFromSproc<T>(storedProcedureName); }
        public List<T> LoadFromSprocWithChildren<T>(string storedProcedureName) where T : class, new() { return _objectCrud.LoadFromSprocWithChildren<T>(storedProcedureName); }
        public List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.LoadFromSprocWithChildren<T>(storedProcedureName, parameters); }

        #endregion

        #region Table CRUD

        public Dictionary<string, object> LoadOne(string tableName, string whereClause, IEnumerable<object> nameValueParameters) { return Provider.LoadOne(tableName, whereClause, ToDictionary(nameValueParameters)); }
        public Dictionary<string, object> LoadOne(string tableName, string whereClause, Dictionary<string, object> parameters) { return Provider.LoadOne(tableName, whereClause, parameters); }
        public Dictionary<string, object> LoadOne(string tableName, string columnName, object columnValue) { return Provider.LoadOne(tableName, columnName, columnValue); }
        public Dictionary<string, object> LoadOne(string tableName) { return Provider.LoadOne(tableName); }
        public List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int maxRecords) { return Provider.LoadTop(tableName, whereClause, ToDictionary(nameValueParameters), orderBy, maxRecords); }
        public List<Dictionary<string, object>> LoadTop(string tableName, int maxRecords) { return Provider.LoadTop(tableName, maxRecords); }
        public List<Dictionary<string, object>> LoadTop(string tableName, string orderBy, int maxRecords) { return Provider.LoadTop(tableName, orderBy, maxRecords); }
        public List<Dictionary<string, object>> LoadTop(string tableName, string whereClause, Dictionary<string, object> parameters, string orderBy, int maxRecords) { return Provider.LoadTop(tableName, whereClause, parameters, orderBy, maxRecords); }
        public List<Dictionary<string, object>> LoadPage(PagingParameters pagingParameters) { return Provider.LoadPage(pagingParameters); }
        /// <summary>
        /// Deletes and inserts by table name go through TableCrud, which also has the identity
        /// support.
        /// </summary>
        public int Delete(string tableName, IEnumerable<object> nameValueParameters) { return _tableCrud.Delete(tableName, ToDictionary(nameValueParameters)); }
        public int Delete(string tableName, Dictionary<string, object> parameters) { return _tableCrud.Delete(tableName, parameters); }
        public int Delete(string tableName, string primaryKey, object value) { return _tableCrud.Delete(tableName, primaryKey, value); }
        public object Insert(string tableName, IEnumerable<object> nameValueParameters) { return _tableCrud.Insert(tableName, ToDictionary(nameValueParameters)); }
        public object Insert(Table table, IEnumerable<object> nameValueParameters) { return _tableCrud.Insert(table, ToDictionary(nameValueParameters)); }
        public object Insert(string tableName, Dictionary<string, object> parameters) { return _tableCrud.Insert(tableName, parameters); }
        public object Insert(Table table, Dictionary<string, object> parameters) { return _tableCrud.Insert(table, parameters); }
        public int Update(string tableName, string primaryKey, object primaryKeyValue, IEnumerable<object> nameValueParameters) { return _tableCrud.Update(tableName, primaryKey, primaryKeyValue, ToDictionary(nameValueParameters)); }
        public int Update(string tableName, Dictionary<string, object> parameters, Dictionary<string, object> compositeKeys) { return _tableCrud.Update(tableName, parameters, compositeKeys); }
        public int Update(string tableName, string primaryKey, object primaryKeyValue, Dictionary<string, object> parameters) { return _tableCrud.Update(tableName, primaryKey, primaryKeyValue, parameters); }
        public List<Dictionary<string, object>> Load(string tableName, string columnName, object columnValue) { return _tableCrud.Load(tableName, columnName, columnValue); }

        #endregion

        #region Object CRUD

        public List<T> LoadWhere<T>(string whereClause, IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.LoadWhere<T>(whereClause, ToDictionary(nameValueParameters)); }
        public List<T> LoadWhere<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy) where T : class, new() { return _objectCrud.LoadWhere<T>(whereClause, ToDictionary(nameValueParameters), orderBy); }
        public List<T> LoadWhere<T>(string whereClause) where T : class, new() { return _objectCrud.LoadWhere<T>(whereClause); }
        public List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms) where T : class, new() { return _objectCrud.LoadWhere<T>(whereClause, parms); }
        public List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms, string orderBy) where T : class, new() { return _objectCrud.LoadWhere<T>(whereClause, parms, orderBy); }
        public int Delete<T>(IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.Delete<T>(ToDictionary(nameValueParameters)); }
        public int Delete<T>(T entity) where T : class, new() { return _objectCrud.Delete(entity); }
        public int Delete<T>(Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.Delete<T>(parameters); }
        public int DeleteByPrimaryKey<T>(object primaryKey) where T : class, new() { return _objectCrud.DeleteByPrimaryKey<T>(primaryKey); }
        public List<T> Load<T>(string sql, IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.Load<T>(sql, ToDictionary(nameValueParameters)); }
        public List<T> Load<T>(string sql) where T : class, new() { return _objectCrud.Load<T>(sql); }
        public List<T> Load<T>(string sql, Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.Load<T>(sql, parameters); }
        public T LoadOne<T>(IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.LoadOne<T>(ToDictionary(nameValueParameters)); }
        public T LoadOne<T>(string whereClause, IEnumerable<object> nameValueParameters) where T : class, new() { return _objectCrud.LoadOne<T>(whereClause, ToDictionary(nameValueParameters)); }
        public T LoadOne<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy) where T : class, new() { return _objectCrud.LoadOne<T>(whereClause, ToDictionary(nameValueParameters), orderBy); }
        public T LoadOne<T>(Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.LoadOne<T>(parameters); }
        public T LoadOne<T>(string whereClause) where T : class, new() { return _objectCrud.LoadOne<T>(whereClause); }
        public T LoadOne<T>(string whereClause, Dictionary<string, object> parameters) where T : class, new() { return _objectCrud.LoadOne<T>(whereClause, parameters); }
        public T LoadOne<T>(string whereClause, Dictionary<string, object> parameters, string orderBy) where T : class, new() { return _objectCrud.LoadOne<T>(whereClause, parameters, orderBy); }
        public T LoadOne<T>() where T : class, new() { return _objectCrud.LoadOne<T>(); }
        /// <summary>
        /// The key is typed object here, so even a string key binds to the ObjectCrud overload that
        /// takes an object, not to one that takes a where clause.
        /// </summary>
        public T LoadByPrimaryKey<T>(object primaryKey) where T : class, new() { return _objectCrud.LoadOne<T>(primaryKey); }
        public List<T> LoadTop<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int records) where T : class, new() { return _objectCrud.LoadTop<T>(whereClause, ToDictionary(nameValueParameters), orderBy, records); }
        public List<T> LoadTop<T>(int records) where T : class, new() { return _objectCrud.LoadTop<T>(records); }
        public List<T> LoadTop<T>(string orderBy, int records) where T : class, new() { return _objectCrud.LoadTop<T>(orderBy, records); }
        public List<T> LoadTop<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int records) where T : class, new() { return _objectCrud.LoadTop<T>(whereClause, parameters, orderBy, records); }
        public List<T> LoadPage<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(whereClause, ToDictionary(nameValueParameters), orderBy, page, pageSize); }
        /// <summary>
        /// Each WithChildren variant calls the same LoadPage with true as the last argument.
        /// Without that argument the plain LoadPage overloads are used.
        /// </summary>
        public List<T> LoadPageWithChildren<T>(string whereClause, IEnumerable<object> nameValueParameters, string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(whereClause, ToDictionary(nameValueParameters), orderBy, page, pageSize, true); }
        public List<T> LoadPage<T>(int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(page, pageSize); }
        /// <summary>
        /// Nulls stand for no where clause, no parameters and no order.
        /// </summary>
        public List<T> LoadPageWithChildren<T>(int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(null, null, null, page, pageSize, true); }
        public List<T> LoadPage<T>(string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(orderBy, page, pageSize); }
        public List<T> LoadPageWithChildren<T>(string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(null, null, orderBy, page, pageSize, true); }
        public List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(whereClause, parameters, orderBy, page, pageSize); }
        public List<T> LoadPageWithChildren<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.LoadPage<T>(whereClause, parameters, orderBy, page, pageSize, true); }
        public long Count<T>() where T : class, new() { return _objectCrud.Count<T>(); }
        public long GetMaxPrimaryKey<T>() where T : class, new() { return _objectCrud.GetMaxPrimaryKey<T>(); }
        public T Insert<T>(T entity) where T : class, new() { return _objectCrud.Insert(entity); }
        public T Update<T>(T entity) where T : class, new() { return _objectCrud.Update(entity); }
        public T Save<T>(T entity) where T : class, new() { return _objectCrud.Save(entity); }
        public void Save<T>(List<T> list) where T : class, new() { _objectCrud.Save(list); }
        public Dictionary<string, object> LoadLookup(Type type) { return _objectCrud.LoadLookup(type); }
        public List<T> LoadLookup<T>() where T : class, new() { return _objectCrud.LoadLookup<T>(); }
        public List<T> Search<T>(T searchParameters, int maxRecords) where T : class, new() { return _objectCrud.Search(searchParameters, maxRecords); }
        public List<T> Search<T>(T searchParameters, int page, int pageSize) where T : class, new() { return _objectCrud.Search(searchParameters, page, pageSize); }
        public List<T> Search<T>(T searchParameters, string orderBy, int maxRecords) where T : class, new() { return _objectCrud.Search(searchParameters, orderBy, maxRecords); }
        public List<T> Search<T>(T searchParameters, string orderBy, int page, int pageSize) where T : class, new() { return _objectCrud.Search(searchParameters, orderBy, page, pageSize); }
        public long SearchCount<T>(T searchParameters) where T : class, new() { return _objectCrud.SearchCount(searchParameters); }
        public List<T> LoadAll<T>(string orderBy) where T : class, new() { return _objectCrud.LoadAll<T>(orderBy); }
        public List<T> LoadAll<T>() where T : class, new() { return _objectCrud.LoadAll<T>(); }
        public List<T> LoadByColumn<T>(string columnName, object columnValue) where T : class, new() { return _objectCrud.LoadByColumn<T>(columnName, columnValue); }
        public Table GetObjectMap<T>() where T : class, new() { return _objectCrud.GetObjectMap<T>(); }

        public IQueryable<T> CreateQuery<T>()
        {
            // T has no constraints here, so LoadAll<T> cannot be called directly. Type.EmptyTypes
            // picks the parameterless LoadAll, and MakeGenericMethod throws at this point when T
            // does not meet LoadAll's class and new() constraints.
            MethodInfo loadAll = typeof(ObjectCrud).GetMethod("LoadAll", Type.EmptyTypes).MakeGenericMethod(typeof(T));
            // Nothing is read here: the delegate runs LoadAll<T> each time it is invoked. Any
            // exception it throws arrives wrapped in a TargetInvocationException from reflection.
            return new global::IQToolkit.Query<T>(() => (IEnumerable<T>)loadAll.Invoke(_objectCrud, null));
        }

        #endregion

        #region Object graphs

        public int DeleteWithChildren<T>(object primaryKey) where T : class, new() { return _objectCrud.DeleteWithChildren<T>(primaryKey); }
        public int DeleteWithChildren<T>(T entity) where T : class, new() { return _objectCrud.DeleteWithChildren(entity); }
        public T LoadWithChildren<T>(object primaryKeyValue) where T : class, new() { return _objectCrud.LoadWithChildren<T>(primaryKeyValue); }
        public T LoadWithChildren<T>(T entity) where T : class, new() { return _objectCrud.LoadWithChildren(entity); }
        public T SaveWithChildren<T>(T entity) where T : class, new() { return _objectCrud.SaveWithChildren(entity); }
        public void SaveWithChildren<T>(List<T> list) where T : class, new() { _objectCrud.SaveWithChildren(list); }
        public List<T> LoadAllWithChildren<T>() where T : class, new() { return _objectCrud.LoadAllWithChildren<T>(); }
        public List<T> LoadAllWithChildren<T>(Dictionary<string, object> parms) where T : class, new() { return _objectCrud.LoadAllWithChildren<T>(parms); }
        public List<T> LoadByColumnWithChildren<T>(string columnName, object columnValue) where T : class, new() { return _objectCrud.LoadByColumnWithChildren<T>(columnName, columnValue); }
        /// <summary>
        /// This takes no type constraints, unlike the other object graph methods.
        /// </summary>
        public bool SetForeignKeys<T, TU>(T parentObject, List<TU> childObjects) { return _objectCrud.SetForeignKeys(parentObject, childObjects); }
        public TC GetLazyValue<T, TC>(T currentObject, Expression<Func<T, TC>> propertyLambda) where T : class, new() where TC : class, new() { return _objectCrud.GetLazyValue(currentObject, propertyLambda); }

        #endregion

        #region Transactions

        public void BeginTransaction()
        {
            // With nesting on and a level already open, only the count rises and no new provider
            // transaction starts. For example, two Begin calls leave the count at 2 and a single
            // provider transaction.
            if (_transactionNesting > 0 && NestedTransactions)
            {
                _transactionNesting++;
                return;
            }
            // This also catches a provider transaction started outside this helper while the count
            // is zero, and a second Begin when NestedTransactions is off.
            if (Provider.IsInTransaction)
                throw new InvalidOperationException("A transaction is already open; set NestedTransactions to nest them");
            Provider.BeginTransaction();
            // A new outer transaction starts at level 1 with the rollback flag cleared, so a flag
            // left over from an earlier transaction cannot affect it.
            _transactionNesting = 1;
            _rollbackOnly = false;
        }

        /// <summary>An inner commit only closes its level; the outer commit commits all, unless an inner level rolled back.</summary>
        public void CommitTransaction()
        {
            // The count is lowered first, and only the level that reaches zero commits on the
            // provider.
            if (_transactionNesting == 0)
                throw new InvalidOperationException("There is no transaction to commit");
            _transactionNesting--;
            if (_transactionNesting > 0)
                return;
            // Trace: Begin (1), Begin (2), Rollback (1, flag set), Commit (0). The provider rolls
            // back and a SqlException tells the caller that nothing was committed.
            if (_rollbackOnly)
            {
                // The flag is cleared before the provider call, so the next transaction starts
                // clean even if that call throws.
                _rollbackOnly = false;
                Provider.RollbackTransaction();
                throw new SqlException("The transaction was rolled back by an inner transaction");
            }
            Provider.CommitTransaction();
        }

        /// <summary>An inner rollback marks the whole transaction to be rolled back; the outer level rolls it back.</summary>
        public void RollbackTransaction()
        {
            if (_transactionNesting == 0)
                throw new InvalidOperationException("There is no transaction to roll back");
            // An inner level cannot roll back the shared provider transaction on its own. It only
            // marks the transaction, and the outermost Commit or Rollback ends it.
            _transactionNesting--;
            if (_transactionNesting > 0)
            {
                _rollbackOnly = true;
                return;
            }
            // At the outermost level the provider rolls back at once, so the flag has no further
            // use and is cleared.
            _rollbackOnly = false;
            Provider.RollbackTransaction();
        }

        #endregion

        #region Connection

        public string ConnectionValid() { return Provider.ConnectionValid(); }
        public void CloseConnection() { Provider.CloseConnection(); }
        public void OpenConnection() { Provider.OpenConnection(); }

        public void Dispose()
        {
            // Logging is turned off first, so the provider stops writing to the stream and an
            // owned log file is closed before the provider is disposed.
            DisableLogging();
            Provider.Dispose();
            // Only the session's own helper clears the session. Disposing any other helper leaves
            // it unchanged.
            if (_session == this)
                _session = null;
        }

        #endregion

        #region Schema

        public bool TableExists(string tableName) { return Provider.TableExists(tableName); }
        /// <summary>
        /// The table name comes from the mapping of T, not from the type's name.
        /// </summary>
        public bool TableExists<T>() { return Provider.TableExists(_mapper.GetObjectMap(typeof(T)).TableName); }
        public List<string> GetDatabases() { return Provider.GetDatabases(); }

        public List<Table> GetDatabaseTables()
        {
            // The mapper adds indexes and foreign keys to the same table objects the provider
            // returned, and that list is what is returned.
            List<Table> tables = Provider.GetDatabaseTables();
            _mapper.MapIndexesForTables(tables);
            _mapper.MapForeignKeyConstraintsForTables(tables);
            return tables;
        }

        /// <summary>Tables and their columns and keys, without reading indexes or foreign keys again.</summary>
        public List<Table> GetDatabaseTablesWithoutIndexesOrForeignKeys() { return Provider.GetDatabaseTables(); }

        public long CountRecordsInTable(string tableName) { return Provider.CountRecordsInTable(tableName); }
        public bool DatabaseExists(string databaseName) { return Provider.DatabaseExists(databaseName); }
        public bool DatabaseExists() { return Provider.DatabaseExists(Provider.DatabaseName); }
        public void CreateDatabase(string databaseName) { Provider.CreateDatabase(databaseName); }
        public void CreateDatabase() { Provider.CreateDatabase(Provider.DatabaseName); }
        public void ChangeDatabase(string databaseName) { Provider.ChangeDatabase(databaseName); }

        /// <summary>
        /// The check runs on every access, so each index method throws NotSupportedException when
        /// the provider lacks index support.
        /// </summary>
        private IIndexProvider IndexProvider
        {
            get
            {
                var indexProvider = Provider as IIndexProvider;
                if (indexProvider == null)
                    throw new NotSupportedException(Provider.FriendlyProviderName + " does not support indexes");
                return indexProvider;
            }
        }

        public bool IndexExists(string tableName, string indexName) { return IndexProvider.IndexExists(tableName, indexName); }
        /// <summary>
        /// The index provider only builds the SQL. The statement itself is run through the
        /// provider's ExecuteNonQuery.
        /// </summary>
        public void CreateIndex(string tableName, Index index) { Provider.ExecuteNonQuery(IndexProvider.GetCreateIndexSql(tableName, index)); }
        public List<Index> GetIndexesForTable(string tableName) { return IndexProvider.GetIndexesForTable(tableName); }
        public bool ForeignKeyExists(string tableName, string columnName, string parentTableName, string parentColumnName) { return Provider.ForeignKeyExists(tableName, columnName, parentTableName, parentColumnName); }
        public List<ForeignKeyConstraint> GetAllConstraints() { return Provider.GetAllForeignKeyConstraints(); }

        #endregion

        #region DDL

        public string GetDatabaseTypeForDbType(DbType dbType, bool isLongText) { return Provider.GetDatabaseTypeForDbType(dbType, isLongText); }
        public DbType GetDbTypeForClrType(Type type) { return Provider.GetDbTypeForClrType(type); }
        public long DropTable<T>() { return Provider.DropTable(_mapper.GetObjectMap(typeof(T)).TableName); }
        public long DropTable(string tableName) { return Provider.DropTable(tableName); }
        /// <summary>
        /// The provider builds the drop SQL and the provider runs it. The result is the affected
        /// row count widened to long.
        /// </summary>
        public long DropSequence(string tableName) { return Provider.ExecuteNonQuery(Provider.GetDropSequenceSql(tableName)); }
        public long DropTrigger(string tableName) { return Provider.ExecuteNonQuery(Provider.GetDropTriggerSql(tableName)); }
        public long TruncateTable<T>() where T : class, new() { return Provider.TruncateTable(_mapper.GetObjectMap(typeof(T)).TableName); }
        public long TruncateTable(string tableName) { return Provider.TruncateTable(tableName); }
        /// <summary>
        /// Assembly.GetCallingAssembly takes the assembly of the code calling this method, so
        /// namespace types are looked up there and not in this library.
        /// </summary>
        public void CreateTablesFromNamespace(string namespaceName) { _objectCrud.CreateTablesFromNamespace(Assembly.GetCallingAssembly(), namespaceName); }
        public void CreateTablesFromNamespace(Assembly assembly, string namespaceName) { _objectCrud.CreateTablesFromNamespace(assembly, namespaceName); }
        public void CreateTableFromClass<T>() where T : class, new() { _objectCrud.CreateTableFromClass<T>(); }
        public void SynchronizeTableStructure<T>() where T : class, new() { _objectCrud.SynchronizeTableStructure<T>(); }
        public void SynchronizeNamespaceStructure(string namespaceName) { _objectCrud.SynchronizeNamespaceStructure(Assembly.GetCallingAssembly(), namespaceName); }
        public void SynchronizeNamespaceStructure(Assembly assembly, string namespaceName) { _objectCrud.SynchronizeNamespaceStructure(assembly, namespaceName); }
        public string GenerateNamespaceSql(string namespaceName) { return _objectCrud.GenerateNamespaceSql(Assembly.GetCallingAssembly(), namespaceName); }
        public string GenerateNamespaceSql(Assembly assembly, string namespaceName) { return _objectCrud.GenerateNamespaceSql(assembly, namespaceName); }
        public string GenerateUpgradeTableSql(Type type) { return _objectCrud.GenerateUpgradeTableSql(type); }
        public string GenerateUpgradeNamespaceSql(string namespaceName) { return _objectCrud.GenerateUpgradeNamespaceSql(Assembly.GetCallingAssembly(), namespaceName); }
        public string GenerateUpgradeNamespaceSql(Assembly assembly, string namespaceName) { return _objectCrud.GenerateUpgradeNamespaceSql(assembly, namespaceName); }
        public void Setup(string namespaceName) { _objectCrud.Setup(Assembly.GetCallingAssembly(), namespaceName); }
        public void Setup(Assembly assembly, string namespaceName) { _objectCrud.Setup(assembly, namespaceName); }
        public void Setup(List<Table> tables) { _objectCrud.Setup(tables); }
        /// <summary>
        /// The mapper first orders the tables by their dependencies, and the create script is then
        /// built in that order.
        /// </summary>
        public string GenerateTablesSql(List<Table> tables) { return Provider.GetCreateTablesSql(_mapper.SortDependencies(tables)); }
        /// <summary>
        /// The column's SQL is run right away, and the Table object is not changed.
        /// </summary>
        public void AddColumn(Table table, Field field) { Provider.ExecuteNonQuery(Provider.GetAddColumnSql(table, field)); }
        public void SyncTableFromEnum(Type enumType, bool oneTimeSync) { _objectCrud.SyncTableFromEnum(enumType, oneTimeSync); }

        /// <summary>Adds a column for each maintenance field the table lacks (dates, else text).</summary>
        public void AddMaintenanceFields(Table table)
        {
            // Only the in-memory Table is changed here and no SQL runs, so a later DDL step must
            // apply the new columns.
            foreach (MaintenanceField maintenanceField in MaintenanceFields)
            {
                // Names are compared ignoring case, so an existing "createdate" column counts as
                // the maintenance field "CreateDate" and is not added again.
                if (table.Fields.Any(o => string.Equals(o.ColumnName, maintenanceField.ColumnName, StringComparison.OrdinalIgnoreCase)))
                    continue;
                // The two date kinds become nullable DateTime fields and every other kind becomes
                // text. The database type is taken from the non-nullable CLR type.
                bool isDate = maintenanceField.FieldType == MaintenanceFieldType.CreateDate || maintenanceField.FieldType == MaintenanceFieldType.UpdateDate;
                Type type = isDate ? typeof(DateTime?) : typeof(string);
                // Text columns get the mapper's default string length and dates get no length.
                // Every added column allows nulls, so rows already in the table stay valid.
                table.Fields.Add(new Field
                {
                    ColumnName = maintenanceField.ColumnName,
                    Table = table,
                    FieldType = type,
                    DatabaseType = Provider.GetDbTypeForClrType(isDate ? typeof(DateTime) : typeof(string)),
                    Length = isDate ? (int?)null : _mapper.DefaultStringLength,
                    AllowDbNull = true
                });
            }
        }

        #endregion

        #region Code generation

        public void CreateClassFromTable(string namespaceString, string tableName, string outputFilePath)
        {
            // Each call reads all tables with their indexes and foreign keys again before any
            // class is generated.
            new CreateEFClassLogic(GetDatabaseTables()).CreateClassFromTable(namespaceString, tableName, outputFilePath);
        }

        public void CreateClassesForDatabase(string namespaceString, string directoryPath)
        {
            new CreateEFClassLogic(GetDatabaseTables()).CreateClassesForDatabase(namespaceString, directoryPath);
        }

        public void CreateVbClassFromTable(string namespaceString, string tableName, string outputFilePath)
        {
            new CreateVbClassLogic(GetDatabaseTables()).CreateVbClassFromTable(namespaceString, tableName, outputFilePath);
        }

        #endregion

        #region Logging

        /// <summary>Logs every SQL statement with its parameters to DataHelper.log in the application folder.</summary>
        public bool EnableLogging()
        {
            // The file sits in the AppDomain's base folder, not in the current working directory.
            return EnableLogging(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DataHelper.log"));
        }

        public bool EnableLogging(string filePath)
        {
            // Any earlier log is turned off first, so an owned file opened before is closed and
            // not leaked.
            DisableLogging();
            // FileMode.Append creates the file when it is missing and otherwise adds to its end.
            // FileShare.ReadWrite lets other readers and writers open the file while it is logged
            // to.
            _logStream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
            _ownsLogStream = true;
            Provider.Log = _logStream;
            return true;
        }

        public bool EnableLogging(ref MemoryStream memoryStream)
        {
            DisableLogging();
            // The ref parameter returns the stream created here to the caller. The caller owns the
            // stream, so disabling the log leaves it open and readable.
            if (memoryStream == null)
                memoryStream = new MemoryStream();
            _logStream = memoryStream;
            _ownsLogStream = false;
            Provider.Log = _logStream;
            return true;
        }

        public bool ClearLog(string filePath)
        {
            // When the file is the open log, it is truncated through that stream so logging can
            // keep writing to it. Paths are compared by exact, case-sensitive string equality.
            if (_logStream is FileStream && ((FileStream)_logStream).Name == Path.GetFullPath(filePath))
            {
                _logStream.SetLength(0);
                return true;
            }
            // A missing file is not created and the method returns false. Otherwise the file is
            // emptied in place.
            if (!File.Exists(filePath))
                return false;
            File.WriteAllText(filePath, string.Empty);
            return true;
        }

        public bool ClearLog(ref MemoryStream memoryStream)
        {
            // Any stream given is cleared, whether or not it is the current log.
            if (memoryStream == null)
                return false;
            memoryStream.SetLength(0);
            return true;
        }

        public bool DisableLogging()
        {
            // The provider is detached even when no log was enabled, and in that case the method
            // returns false.
            Provider.Log = null;
            if (_logStream == null)
                return false;
            // Only a file opened by EnableLogging is disposed. A caller's MemoryStream is just
            // released.
            if (_ownsLogStream)
                _logStream.Dispose();
            _logStream = null;
            return true;
        }

        #endregion
    }
}

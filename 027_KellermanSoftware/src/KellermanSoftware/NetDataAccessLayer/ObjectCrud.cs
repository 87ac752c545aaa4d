/*
 * Maps objects of mapped classes to table rows and back. IAutoMap supplies each class's Table
 * description, reflection reads and writes property values through its Field entries, and
 * ITableCrud, IDatabaseProvider and IStoredProcedureProvider run the SQL. A write goes from the
 * entity to a column-to-value dictionary (ToParameters), then to the maintenance fields and the
 * table crud call. After that the generated key and maintenance values are copied back and the
 * object is marked old. A read turns each record into a new object, marks it old and runs
 * AfterRead. The graph methods walk parent and child properties recursively and call the public
 * generic methods through reflection, and the last region creates or extends tables from mapped
 * classes and enums.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using KellermanSoftware.NetDataAccessLayer.LoadWithChildren;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Loads, saves and deletes objects of mapped classes, and creates their tables.
    /// </summary>
    public class ObjectCrud : IObjectCrud
    {
        private readonly IDatabaseProvider _provider;
        private readonly IAutoMap _mapper;
        private readonly ITableCrud _tableCrud;
        private readonly IStoredProcedureProvider _sprocs;

        /// <summary>
        /// The four collaborators are kept for the object's lifetime. _provider and _mapper are
        /// used by nearly every method.
        /// </summary>
        public ObjectCrud(IDatabaseProvider provider, IAutoMap mapper, ITableCrud tableCrud, IStoredProcedureProvider sprocs)
        {
            _provider = provider;
            _mapper = mapper;
            _tableCrud = tableCrud;
            _sprocs = sprocs;
        }

        /// <summary>
        /// A null hook is skipped. A set hook is called with the class's Table and the entity.
        /// </summary>
        public IRecordHook AfterRead { get; set; }
        public IRecordHook BeforeInsert { get; set; }
        public IRecordHook BeforeUpdate { get; set; }
        public IRecordHook BeforeDelete { get; set; }
        public IRecordHook AfterInsert { get; set; }
        public IRecordHook AfterUpdate { get; set; }
        public IRecordHook AfterDelete { get; set; }

        /// <summary>The user written to the user maintenance fields.</summary>
        public string CurrentUser { get; set; }

        #region Mapping values

        public Table GetObjectMap<T>() where T : class, new()
        {
            return _mapper.GetObjectMap(typeof(T));
        }

        private Table Map(Type type)
        {
            return _mapper.GetObjectMap(type);
        }

        private string FullName(Table table)
        {
            return table.GetFullTableName(_provider);
        }

        /// <summary>
        /// Returns null when the field has no property, or when its composition owner object is
        /// null. When the property holds the parent object of a foreign key, its type being the
        /// foreign table's class, the parent's key is returned instead. For example, a Customer
        /// property whose object has key 42 yields 42 for the column.
        /// </summary>
        private static object GetFieldValue(Field field, object entity)
        {
            if (field.PropertyInfo == null)
                return null;
            object owner = entity;
            if (field.CompositionProperty != null)
            {
                owner = field.CompositionProperty.GetValue(entity, null);
                if (owner == null)
                    return null;
            }
            object value = field.PropertyInfo.GetValue(owner, null);
            if (field.ForeignKeyTable != null && value != null && field.ForeignKeyTable.PrimaryKey != null && field.PropertyInfo.PropertyType == field.ForeignKeyTable.ClassType)
                return field.ForeignKeyTable.PrimaryKey.PropertyInfo.GetValue(value, null);
            return value;
        }

        /// <summary>
        /// A null composition owner is created with its parameterless constructor and attached
        /// first, so a later read finds it. Values are converted from their runtime type to the
        /// property type with Common.ChangeType, and null is written as null.
        /// </summary>
        private static void SetFieldValue(Field field, object entity, object value)
        {
            object owner = entity;
            if (field.CompositionProperty != null)
            {
                owner = field.CompositionProperty.GetValue(entity, null);
                if (owner == null)
                {
                    owner = Activator.CreateInstance(field.CompositionProperty.PropertyType);
                    field.CompositionProperty.SetValue(entity, owner, null);
                }
            }
            field.PropertyInfo.SetValue(owner, value == null ? null : Common.ChangeType(value, value.GetType(), field.PropertyInfo.PropertyType), null);
        }

        /// <summary>
        /// True for null, and for a value type equal to its zero value, such as 0, false or
        /// Guid.Empty. A non-null reference value is never default.
        /// </summary>
        private static bool IsDefault(object value)
        {
            if (value == null)
                return true;
            Type type = value.GetType();
            if (type.IsValueType)
                return value.Equals(Activator.CreateInstance(type));
            return false;
        }

        /// <summary>The column values of an object, one per column; a parent object gives its key.</summary>
        private Dictionary<string, object> ToParameters(Table table, object entity, bool includeKey)
        {
            // Several fields may share one column, for example a parent object property and its
            // scalar key property. The first field adds the column, and a later one only fills it
            // when the first gave null. So a null Customer object followed by CustomerId 7 sends
            // 7.
            var parameters = new Dictionary<string, object>();
            foreach (Field field in table.Fields)
            {
                if (parameters.ContainsKey(field.ColumnName))
                {
                    if (parameters[field.ColumnName] == null)
                        parameters[field.ColumnName] = GetFieldValue(field, entity);
                    continue;
                }
                if (field.PropertyInfo == null)
                    continue;
                // includeKey is false for identity inserts and for updates, where the key goes
                // into the WHERE part instead of SET.
                if ((field.IsPrimaryKey || field.IsCompositeKey) && !includeKey)
                    continue;
                object value = GetFieldValue(field, entity);
                // Enums are sent as their underlying integer. For example, a member with value 2
                // is sent as 2.
                if (value != null && value.GetType().IsEnum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                parameters.Add(field.ColumnName, value);
            }
            return parameters;
        }

        private List<T> ToObjects<T>(IEnumerable<Dictionary<string, object>> records) where T : class, new()
        {
            // The map is looked up once and reused for every record.
            Table table = Map(typeof(T));
            var result = new List<T>();
            foreach (Dictionary<string, object> record in records)
                result.Add(ToObject<T>(table, record));
            return result;
        }

        private T ToObject<T>(Table table, Dictionary<string, object> record) where T : class, new()
        {
            var entity = new T();
            // Every field whose column matches the record key, compared without case, is set.
            // Record columns with no field are ignored, and parent object properties are skipped
            // because a record holds only their key.
            foreach (KeyValuePair<string, object> pair in record)
            {
                foreach (Field field in table.Fields)
                {
                    if (field.PropertyInfo == null || (field.ForeignKeyTable != null && field.PropertyInfo.PropertyType == field.ForeignKeyTable.ClassType))
                        continue;
                    if (!string.Equals(field.ColumnName, pair.Key, StringComparison.OrdinalIgnoreCase))
                        continue;
                    try
                    {
                        SetFieldValue(field, entity, pair.Value);
                    }
                    catch (Exception ex)
                    {
                        // A conversion failure is rethrown as a SqlException that names the column
                        // and keeps the original exception.
                        throw new SqlException(string.Format("Could not convert {0}, {1}", field.ColumnName, ex.Message), ex);
                    }
                }
            }
            // The object is marked old before AfterRead, so the hook sees an unmodified, not-new
            // object.
            MakeOld(table, entity);
            if (AfterRead != null)
                AfterRead.ProcessRecordHook(table, entity);
            return entity;
        }

        /// <summary>
        /// The IsNew and IsDirty flags are cleared only when the class maps them and they are
        /// writable.
        /// </summary>
        private static void MakeOld(Table table, object entity)
        {
            if (table.IsNew != null && table.IsNew.CanWrite)
                table.IsNew.SetValue(entity, false, null);
            if (table.IsDirty != null && table.IsDirty.CanWrite)
                table.IsDirty.SetValue(entity, false, null);
        }

        /// <summary>Maps property names of the parameters to column names.</summary>
        private Dictionary<string, object> PropertiesToColumns(Table table, Dictionary<string, object> parameters)
        {
            // Accepts keys as property names or column names, with or without the provider's
            // parameter prefix. With prefix "@", "@FirstName" loses the prefix and maps to the
            // column of property FirstName. A name that matches no property is kept without its
            // prefix.
            var result = new Dictionary<string, object>();
            foreach (KeyValuePair<string, object> pair in parameters)
            {
                string name = pair.Key;
                if (name.StartsWith(_provider.ParameterPrefix))
                    name = name.Substring(_provider.ParameterPrefix.Length);
                // Foreign key fields are excluded, so a parent object property never supplies the
                // column name.
                Field field = table.Fields.FirstOrDefault(o => o.PropertyInfo != null && o.PropertyInfo.Name == name && o.ForeignKeyTable == null);
                result[field != null ? field.ColumnName : name] = pair.Value;
            }
            return result;
        }

        private Field KeyOf(Table table)
        {
            // Tables without a single primary key, including those with composite keys, fail here
            // with a SqlException.
            if (table.PrimaryKey == null)
                throw new SqlException("Primary key is null for " + table.ClassName);
            return table.PrimaryKey;
        }

        #endregion

        #region Maintenance fields

        private void FillMaintenanceFields(Table table, Dictionary<string, object> parameters, bool isInsert)
        {
            // Nothing is filled unless the mapper enables maintenance fields and defines them.
            if (!_mapper.FillInMaintenanceFields || _mapper.MaintenanceFields == null)
                return;
            foreach (MaintenanceField maintenanceField in _mapper.MaintenanceFields)
            {
                object value;
                switch (maintenanceField.FieldType)
                {
                    case MaintenanceFieldType.CreateDate:
                        // Create date and create user are written only on insert. Update date and
                        // user are written on both insert and update.
                        if (!isInsert) continue;
                        value = DateTime.Now;
                        break;
                    case MaintenanceFieldType.CreateUser:
                        if (!isInsert) continue;
                        // CurrentUser wins; when it is null, the operating system user name is
                        // used.
                        value = CurrentUser ?? Environment.UserName;
                        break;
                    case MaintenanceFieldType.UpdateDate:
                        value = DateTime.Now;
                        break;
                    case MaintenanceFieldType.UpdateUser:
                        value = CurrentUser ?? Environment.UserName;
                        break;
                    default:
                        // Any other maintenance field type gets the machine name.
                        value = Environment.MachineName;
                        break;
                }
                Field field = table.Fields.FirstOrDefault(o => string.Equals(o.ColumnName, maintenanceField.ColumnName, StringComparison.OrdinalIgnoreCase));
                // A maintenance column the class does not map is not added, so it is never sent.
                if (field == null)
                    continue;
                // This overwrites whatever ToParameters read from the entity for that column.
                parameters[field.ColumnName] = value;
            }
        }

        private void CopyMaintenanceFields(Table table, Dictionary<string, object> parameters, object entity)
        {
            if (!_mapper.FillInMaintenanceFields || _mapper.MaintenanceFields == null)
                return;
            foreach (MaintenanceField maintenanceField in _mapper.MaintenanceFields)
            {
                // Writes the stored maintenance values back into the entity so it matches the row.
                // Fields without a property are skipped.
                Field field = table.Fields.FirstOrDefault(o => o.PropertyInfo != null && string.Equals(o.ColumnName, maintenanceField.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (field != null && parameters.ContainsKey(field.ColumnName))
                    SetFieldValue(field, entity, parameters[field.ColumnName]);
            }
        }

        #endregion

        #region Insert, update, save, delete

        public T Insert<T>(T entity) where T : class, new()
        {
            // The runtime type is mapped, so an entity passed as a base type is stored as its own
            // class.
            Table table = Map(entity.GetType());
            // BeforeInsert runs before values are read, so changes the hook makes are saved.
            if (BeforeInsert != null)
                BeforeInsert.ProcessRecordHook(table, entity);
            // Identity keys are left out so the database generates them. Assigned keys and
            // composite keys must be sent by the caller.
            bool includeKey = table.HasCompositeKeys || (table.PrimaryKey != null && table.PrimaryKey.KeyType != PrimaryKeyType.Identity);
            Dictionary<string, object> parameters = ToParameters(table, entity, includeKey);
            FillMaintenanceFields(table, parameters, true);
            object key = _tableCrud.Insert(table, parameters);
            // The returned key is written back only for single-key tables, and only when it is
            // neither null nor DBNull.
            if (!table.HasCompositeKeys && key != null && key != DBNull.Value)
                SetFieldValue(table.PrimaryKey, entity, key);
            CopyMaintenanceFields(table, parameters, entity);
            // The order is copy maintenance values, mark old, then AfterInsert, so the hook sees
            // the final state.
            MakeOld(table, entity);
            if (AfterInsert != null)
                AfterInsert.ProcessRecordHook(table, entity);
            return entity;
        }

        public T Update<T>(T entity) where T : class, new()
        {
            Table table = Map(entity.GetType());
            if (BeforeUpdate != null)
                BeforeUpdate.ProcessRecordHook(table, entity);
            Dictionary<string, object> parameters = ToParameters(table, entity, false);
            FillMaintenanceFields(table, parameters, false);
            // Composite keys become a column-to-value dictionary for the WHERE part. A single key
            // is matched on its column alone.
            if (table.HasCompositeKeys)
            {
                var keys = table.CompositeKeys.ToDictionary(o => o.ColumnName, o => GetFieldValue(o, entity));
                _tableCrud.Update(FullName(table), parameters, keys);
            }
            else
            {
                Field key = KeyOf(table);
                _tableCrud.Update(FullName(table), key.ColumnName, GetFieldValue(key, entity), parameters);
            }
            CopyMaintenanceFields(table, parameters, entity);
            MakeOld(table, entity);
            if (AfterUpdate != null)
                AfterUpdate.ProcessRecordHook(table, entity);
            return entity;
        }

        /// <summary>Insert when the object is new (IsNew, or its key not set), else Update.</summary>
        public T Save<T>(T entity) where T : class, new()
        {
            // The decision order is: the IsNew property (which must be a bool) when the class maps
            // one, then a database lookup for composite keys, then the single key. A default key
            // means new, so an int key of 0 inserts and 15 updates.
            Table table = Map(entity.GetType());
            bool isNew;
            if (table.IsNew != null)
                isNew = (bool)table.IsNew.GetValue(entity, null);
            else if (table.HasCompositeKeys)
                isNew = !RecordExists(table, table.CompositeKeys.ToDictionary(o => o.ColumnName, o => GetFieldValue(o, entity)));
            else
                isNew = IsDefault(GetFieldValue(KeyOf(table), entity));
            return isNew ? Insert(entity) : Update(entity);
        }

        public void Save<T>(List<T> list) where T : class, new()
        {
            // Each object is saved by its own call, in list order.
            foreach (T entity in list)
                Save(entity);
        }

        private bool RecordExists(Table table, Dictionary<string, object> keys)
        {
            // Builds "SELECT 1 FROM table" followed by a WHERE clause over the key columns.
            string sql = "SELECT 1 FROM " + FullName(table) + "\r\n" + Common.ParametersToWhereClause(_provider, keys);
            return _provider.RecordExists(sql, keys);
        }

        public int Delete<T>(T entity) where T : class, new()
        {
            Table table = Map(entity.GetType());
            if (BeforeDelete != null)
                BeforeDelete.ProcessRecordHook(table, entity);
            int count;
            // The count is whatever the table crud reports. AfterDelete runs even when it is 0.
            if (table.HasCompositeKeys)
                count = _tableCrud.Delete(FullName(table), table.CompositeKeys.ToDictionary(o => o.ColumnName, o => GetFieldValue(o, entity)));
            else
                count = _tableCrud.Delete(FullName(table), KeyOf(table).ColumnName, GetFieldValue(table.PrimaryKey, entity));
            if (AfterDelete != null)
                AfterDelete.ProcessRecordHook(table, entity);
            return count;
        }

        public int Delete<T>(Dictionary<string, object> parameters) where T : class, new()
        {
            // Parameter names may be property names. No delete hooks run on this path or in
            // DeleteByPrimaryKey.
            Table table = Map(typeof(T));
            return _tableCrud.Delete(FullName(table), PropertiesToColumns(table, parameters));
        }

        public int DeleteByPrimaryKey<T>(object primaryKeyValue) where T : class, new()
        {
            Table table = Map(typeof(T));
            return _tableCrud.Delete(FullName(table), KeyOf(table).ColumnName, primaryKeyValue);
        }

        #endregion

        #region Loading

        private string SelectSql(Table table, string whereClause, string orderBy)
        {
            // Each clause starts on its own line, and an empty where or order by adds nothing.
            var sb = new StringBuilder("SELECT * FROM " + FullName(table));
            if (!string.IsNullOrEmpty(whereClause))
                sb.Append("\r\n").Append(Common.WhereClause(whereClause));
            if (!string.IsNullOrEmpty(orderBy))
                sb.Append("\r\n").Append(Common.OrderByClause(orderBy));
            return sb.ToString();
        }

        /// <summary>A {Table} placeholder in the SQL stands for the class's table.</summary>
        private string ReplaceTable(Table table, string sql)
        {
            // Replaces every exact "{Table}" with the full table name. For example, "{Table}.Age >
            // 5" becomes that name followed by ".Age > 5". Null passes through unchanged.
            return sql == null ? null : sql.Replace("{Table}", FullName(table));
        }

        public List<T> Load<T>(string sql) where T : class, new()
        {
            return Load<T>(sql, new Dictionary<string, object>());
        }

        public List<T> Load<T>(string sql, Dictionary<string, object> parameters) where T : class, new()
        {
            // The caller's SQL runs whole; only the {Table} placeholder is replaced.
            return ToObjects<T>(_provider.Load(ReplaceTable(Map(typeof(T)), sql), parameters));
        }

        public List<T> LoadAll<T>() where T : class, new()
        {
            return LoadAll<T>(null);
        }

        public List<T> LoadAll<T>(string orderBy) where T : class, new()
        {
            return LoadWhere<T>(null, null, orderBy);
        }

        public List<T> LoadWhere<T>(string whereClause) where T : class, new()
        {
            return LoadWhere<T>(whereClause, null, null);
        }

        public List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms) where T : class, new()
        {
            return LoadWhere<T>(whereClause, parms, null);
        }

        public List<T> LoadWhere<T>(string whereClause, Dictionary<string, object> parms, string orderBy) where T : class, new()
        {
            Table table = Map(typeof(T));
            return ToObjects<T>(_provider.Load(SelectSql(table, ReplaceTable(table, whereClause), orderBy), parms));
        }

        public List<T> LoadByColumn<T>(string columnName, object columnValue) where T : class, new()
        {
            Table table = Map(typeof(T));
            // columnName is used as given and is not mapped from a property name.
            return ToObjects<T>(_tableCrud.Load(FullName(table), columnName, columnValue));
        }

        public T LoadOne<T>() where T : class, new()
        {
            // Loads at most one row. FirstOrDefault gives null when nothing matches.
            return LoadTop<T>(null, null, null, 1).FirstOrDefault();
        }

        public T LoadOne<T>(Dictionary<string, object> parameters) where T : class, new()
        {
            Table table = Map(typeof(T));
            // Mapping to columns lets callers pass property names. The same dictionary supplies
            // both the WHERE clause and its values.
            Dictionary<string, object> columns = PropertiesToColumns(table, parameters);
            return LoadTop<T>(Common.ParametersToWhereClause(_provider, columns), columns, null, 1).FirstOrDefault();
        }

        /// <summary>
        /// A string argument binds to the whereClause overload and a dictionary to the parameter
        /// overload, so only other key types reach this one.
        /// </summary>
        public T LoadOne<T>(object primaryKeyValue) where T : class, new()
        {
            Table table = Map(typeof(T));
            var parameters = new Dictionary<string, object> { { KeyOf(table).ColumnName, primaryKeyValue } };
            return LoadTop<T>(Common.ParametersToWhereClause(_provider, parameters), parameters, null, 1).FirstOrDefault();
        }

        public T LoadOne<T>(string whereClause) where T : class, new()
        {
            return LoadTop<T>(whereClause, null, null, 1).FirstOrDefault();
        }

        public T LoadOne<T>(string whereClause, Dictionary<string, object> parameters) where T : class, new()
        {
            return LoadTop<T>(whereClause, parameters, null, 1).FirstOrDefault();
        }

        public T LoadOne<T>(string whereClause, Dictionary<string, object> parameters, string orderBy) where T : class, new()
        {
            return LoadTop<T>(whereClause, parameters, orderBy, 1).FirstOrDefault();
        }

        public List<T> LoadTop<T>(int records) where T : class, new()
        {
            return LoadTop<T>(null, null, null, records);
        }

        public List<T> LoadTop<T>(string orderBy, int records) where T : class, new()
        {
            return LoadTop<T>(null, null, orderBy, records);
        }

        public List<T> LoadTop<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int records) where T : class, new()
        {
            Table table = Map(typeof(T));
            // The provider builds the row-limited SQL from the table, where, order and count.
            return ToObjects<T>(_provider.LoadTop(FullName(table), ReplaceTable(table, whereClause), parameters, orderBy, records));
        }

        public List<T> LoadPage<T>(int page, int pageSize) where T : class, new()
        {
            return LoadPage<T>(null, null, null, page, pageSize, false);
        }

        public List<T> LoadPage<T>(string orderBy, int page, int pageSize) where T : class, new()
        {
            return LoadPage<T>(null, null, orderBy, page, pageSize, false);
        }

        public List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize) where T : class, new()
        {
            return LoadPage<T>(whereClause, parameters, orderBy, page, pageSize, false);
        }

        /// <summary>One page (from 1); sorted by the key when no order is given, so that pages do not overlap.</summary>
        public List<T> LoadPage<T>(string whereClause, Dictionary<string, object> parameters, string orderBy, int page, int pageSize, bool loadChildren) where T : class, new()
        {
            Table table = Map(typeof(T));
            // Without an order the page is sorted by the key. KeyOf then throws for tables without
            // a single primary key.
            if (string.IsNullOrEmpty(orderBy))
                orderBy = _provider.Wrap(KeyOf(table).ColumnName);
            whereClause = ReplaceTable(table, whereClause);
            var paging = new PagingParameters
            {
                TableName = FullName(table),
                PrimaryKeyName = table.PrimaryKey == null ? null : _provider.Wrap(table.PrimaryKey.ColumnName),
                WhereClause = Common.WhereClause(whereClause),
                Parameters = parameters ?? new Dictionary<string, object>(),
                OrderByClause = Common.OrderByClause(orderBy),
                PageNumber = page,
                PageSize = pageSize
            };
            List<T> list = ToObjects<T>(_provider.LoadPage(paging));
            if (loadChildren)
                list = list.Select(o => LoadWithChildren(o)).ToList();
            return list;
        }

        public long Count<T>() where T : class, new()
        {
            return Convert.ToInt64(_provider.ExecuteScalar("SELECT COUNT(*) FROM " + FullName(Map(typeof(T)))));
        }

        public long GetMaxPrimaryKey<T>() where T : class, new()
        {
            Table table = Map(typeof(T));
            return _provider.GetMaxPrimaryKey(FullName(table), KeyOf(table).ColumnName);
        }

        /// <summary>First text column to key, for each record.</summary>
        public Dictionary<string, object> LoadLookup(Type type)
        {
            Table table = Map(type);
            string textColumn = _mapper.GetFirstStringColumn(table);
            // Without a string column the lookup cannot be built, so ArgumentException is thrown.
            if (textColumn == null)
                throw new ArgumentException("There is no text column in " + table.TableName);
            string key = KeyOf(table).ColumnName;
            // Rows come sorted by the text column.
            string sql = string.Format("SELECT {0}, {1} FROM {2} ORDER BY {0}", _provider.Wrap(textColumn), _provider.Wrap(key), FullName(table));
            var result = new Dictionary<string, object>();
            foreach (Dictionary<string, object> record in _provider.Load(sql))
            {
                string text = Convert.ToString(record[textColumn]);
                // When two rows share a text, the first one in that order keeps its key and the
                // others are dropped.
                if (!result.ContainsKey(text))
                    result.Add(text, record[key]);
            }
            return result;
        }

        public List<T> LoadLookup<T>() where T : class, new()
        {
            string textColumn = _mapper.GetFirstStringColumn(Map(typeof(T)));
            // Sorted by the first text column, or unsorted when the class has none.
            return LoadAll<T>(textColumn == null ? null : _provider.Wrap(textColumn));
        }

        #endregion

        #region Search

        /// <summary>The populated properties as a WHERE clause: text with LIKE, other values with =.</summary>
        private string SearchWhereClause(Table table, object searchParameters, Dictionary<string, object> parameters)
        {
            var sb = new StringBuilder();
            foreach (Field field in table.Fields)
            {
                // Parent object properties are skipped because their column is searched through
                // the scalar key property.
                if (field.PropertyInfo == null || field.ForeignKeyTable != null && field.PropertyInfo.PropertyType == field.ForeignKeyTable.ClassType)
                    continue;
                object value = GetFieldValue(field, searchParameters);
                // Default values, byte arrays and columns already added are skipped. As a result,
                // 0, false and other zero values can never be searched for.
                if (IsDefault(value) || value is byte[] || parameters.ContainsKey(field.ColumnName))
                    continue;
                if (value is string && ((string)value).Length == 0)
                    continue;
                // Enums are compared as their underlying integer.
                if (value.GetType().IsEnum)
                    value = Convert.ChangeType(value, Enum.GetUnderlyingType(value.GetType()));
                // The SQL parameter name is the column name with spaces removed. For example,
                // "First Name" becomes the prefix plus "FirstName".
                string parameterName = field.ColumnName.Replace(" ", string.Empty);
                sb.Append(sb.Length == 0 ? "WHERE " : "\r\nAND ");
                // Text uses LIKE, so wildcards come from the caller's value. For example, Name
                // "Sm%" and Age 30 give a Name LIKE condition and an Age = condition joined by
                // AND.
                sb.AppendFormat("{0} {1} {2}{3}", _provider.Wrap(field.ColumnName), value is string ? "LIKE" : "=", _provider.ParameterPrefix, parameterName);
                parameters.Add(field.ColumnName, value);
            }
            return sb.ToString();
        }

        public List<T> Search<T>(T searchParameters, int maxRecords) where T : class, new()
        {
            return Search(searchParameters, null, maxRecords);
        }

        public List<T> Search<T>(T searchParameters, int page, int pageSize) where T : class, new()
        {
            return Search(searchParameters, null, page, pageSize);
        }

        public List<T> Search<T>(T searchParameters, string orderBy, int maxRecords) where T : class, new()
        {
            Table table = Map(typeof(T));
            var parameters = new Dictionary<string, object>();
            string where = SearchWhereClause(table, searchParameters, parameters);
            // A limit of 0 or less means no limit, so a plain select is run.
            if (maxRecords <= 0)
                return ToObjects<T>(_provider.Load(SelectSql(table, where, orderBy), parameters));
            return LoadTop<T>(where, parameters, orderBy, maxRecords);
        }

        public List<T> Search<T>(T searchParameters, string orderBy, int page, int pageSize) where T : class, new()
        {
            Table table = Map(typeof(T));
            var parameters = new Dictionary<string, object>();
            string where = SearchWhereClause(table, searchParameters, parameters);
            // Paging goes through LoadPage, which falls back to key order when orderBy is null.
            return LoadPage<T>(where, parameters, orderBy, page, pageSize, false);
        }

        public long SearchCount<T>(T searchParameters) where T : class, new()
        {
            Table table = Map(typeof(T));
            var parameters = new Dictionary<string, object>();
            string where = SearchWhereClause(table, searchParameters, parameters);
            // With no populated property the WHERE part is empty and every row is counted.
            return Convert.ToInt64(_provider.ExecuteScalar("SELECT COUNT(*) FROM " + FullName(table) + "\r\n" + where, parameters));
        }

        #endregion

        #region Object graphs

        private LoadWithChildrenLogic ChildrenLogic()
        {
            // A new logic object is made per call, carrying the AfterRead hook that is current at
            // that moment.
            return new LoadWithChildrenLogic(_mapper, _provider, AfterRead);
        }

        public T LoadWithChildren<T>(object primaryKeyValue) where T : class, new()
        {
            Table table = Map(typeof(T));
            var parms = new Dictionary<string, object> { { KeyOf(table).ColumnName, primaryKeyValue } };
            // Returns null when no row has the key.
            return ChildrenLogic().LoadWithChildren<T>(parms).FirstOrDefault();
        }

        public T LoadWithChildren<T>(T entity) where T : class, new()
        {
            Table table = Map(typeof(T));
            // The object is reloaded by its key. Unsaved changes in the given entity are not in
            // the returned object.
            return LoadWithChildren<T>(GetFieldValue(KeyOf(table), entity));
        }

        public List<T> LoadAllWithChildren<T>() where T : class, new()
        {
            return ChildrenLogic().LoadWithChildren<T>();
        }

        public List<T> LoadAllWithChildren<T>(Dictionary<string, object> parms) where T : class, new()
        {
            // Property names are mapped to column names first. LoadByColumnWithChildren below uses
            // its column name as given.
            return ChildrenLogic().LoadWithChildren<T>(PropertiesToColumns(Map(typeof(T)), parms));
        }

        public List<T> LoadByColumnWithChildren<T>(string columnName, object columnValue) where T : class, new()
        {
            return ChildrenLogic().LoadWithChildren<T>(new Dictionary<string, object> { { columnName, columnValue } });
        }

        /// <summary>Saves the object, then its children with their foreign key set to it.</summary>
        public T SaveWithChildren<T>(T entity) where T : class, new()
        {
            // Each call starts with an empty visited list.
            SaveGraph(entity, new List<object>());
            return entity;
        }

        public void SaveWithChildren<T>(List<T> list) where T : class, new()
        {
            // One visited list is shared by the whole list, so an object reached from several
            // roots is saved once.
            var saved = new List<object>();
            foreach (T entity in list)
                SaveGraph(entity, saved);
        }

        private void SaveGraph(object entity, List<object> saved)
        {
            // List.Contains uses Equals, which by default is reference identity. The object is
            // added before any recursion, so a child that points back to its parent ends the walk.
            if (saved.Contains(entity))
                return;
            saved.Add(entity);
            Table table = Map(entity.GetType());
            // Parents are saved first so their keys exist. SetParentKeys then copies those keys
            // into this object before it is saved.
            foreach (PropertyInfo parentProperty in ReflectionHelper.GetParentProperties(entity.GetType(), _mapper))
            {
                object parent = parentProperty.GetValue(entity, null);
                if (parent != null && !saved.Contains(parent))
                    SaveGraph(parent, saved);
            }
            SetParentKeys(table, entity);
            SaveObject(entity);
            // Children are saved after the object, so its key, possibly just generated, can be set
            // on them. Child properties that are not an IList are skipped.
            foreach (PropertyInfo childProperty in ReflectionHelper.GetChildProperties(entity.GetType(), _mapper))
            {
                var children = childProperty.GetValue(entity, null) as IList;
                if (children == null)
                    continue;
                foreach (object child in children)
                {
                    SetForeignKey(table, entity, child);
                    SaveGraph(child, saved);
                }
            }
        }

        private void SaveObject(object entity)
        {
            // Selects Save<T>(T entity). Its parameter is the type parameter itself, which is not
            // a generic type, unlike the List<T> overload. Closing it over the runtime type makes
            // Map and the hooks see the real class.
            MethodInfo save = typeof(ObjectCrud).GetMethods().First(o => o.Name == "Save" && o.IsGenericMethod && !o.GetParameters()[0].ParameterType.IsGenericType);
            save.MakeGenericMethod(entity.GetType()).Invoke(this, new[] { entity });
        }

        /// <summary>Copies the key of each parent object into the scalar foreign key property of the same column.</summary>
        private void SetParentKeys(Table table, object entity)
        {
            // For each parent object property, another field on the same column whose type is not
            // the parent class is taken as the scalar key. For example, an Order whose Customer
            // has key 42 gets CustomerId 42. Nothing is copied when the parent or the scalar field
            // is missing.
            foreach (Field fk in table.Fields.Where(o => o.ForeignKeyTable != null && o.PropertyInfo != null && o.PropertyInfo.PropertyType == o.ForeignKeyTable.ClassType))
            {
                object parent = fk.PropertyInfo.GetValue(entity, null);
                Field scalar = table.Fields.FirstOrDefault(o => o != fk && o.ColumnName == fk.ColumnName && o.PropertyInfo != null && o.PropertyInfo.PropertyType != fk.ForeignKeyTable.ClassType);
                if (parent != null && scalar != null)
                    SetFieldValue(scalar, entity, fk.ForeignKeyTable.PrimaryKey.PropertyInfo.GetValue(parent, null));
            }
        }

        /// <summary>Sets the child's foreign key to the parent: its parent object property and its key column property.</summary>
        private bool SetForeignKey(Table parentTable, object parent, object child)
        {
            bool set = false;
            Table childTable = Map(child.GetType());
            // The parent's key is read once; KeyOf throws when the parent table has no single
            // primary key.
            object key = GetFieldValue(KeyOf(parentTable), parent);
            // Matches child fields whose ForeignKeyTable is the parent's Table by ==. Both the
            // object reference and every scalar property on that column are set.
            foreach (Field fk in childTable.Fields.Where(o => o.ForeignKeyTable == parentTable))
            {
                if (fk.PropertyInfo != null && fk.PropertyInfo.PropertyType == parentTable.ClassType)
                {
                    fk.PropertyInfo.SetValue(child, parent, null);
                    set = true;
                }
                foreach (Field scalar in childTable.Fields.Where(o => o.ColumnName == fk.ColumnName && o.PropertyInfo != null && o.PropertyInfo.PropertyType != parentTable.ClassType))
                {
                    SetFieldValue(scalar, child, key);
                    set = true;
                }
            }
            return set;
        }

        public bool SetForeignKeys<T, TU>(T parentObject, List<TU> childObjects)
        {
            Table parentTable = Map(typeof(T));
            bool set = false;
            foreach (TU child in childObjects)
                set |= SetForeignKey(parentTable, parentObject, child);
            return set;
        }

        public int DeleteWithChildren<T>(object primaryKeyValue) where T : class, new()
        {
            T entity = LoadWithChildren<T>(primaryKeyValue);
            // Returns 0 when no row has the key.
            if (entity == null)
                return 0;
            return DeleteWithChildren(entity);
        }

        /// <summary>Deletes the children (loaded from the database), then the object.</summary>
        public int DeleteWithChildren<T>(T entity) where T : class, new()
        {
            return DeleteGraph(entity);
        }

        private int DeleteGraph(object entity)
        {
            Type type = entity.GetType();
            Table table = Map(type);
            object key = GetFieldValue(KeyOf(table), entity);
            int count = 0;
            foreach (PropertyInfo childProperty in ReflectionHelper.GetChildProperties(type, _mapper))
            {
                // The child type is the first generic argument of the list property, and only the
                // first foreign key field pointing at this table is used.
                Type childType = childProperty.PropertyType.GetGenericArguments()[0];
                Table childTable = Map(childType);
                Field fk = childTable.Fields.FirstOrDefault(o => o.ForeignKeyTable == table);
                if (fk == null)
                    continue;
                MethodInfo loadByColumn = typeof(ObjectCrud).GetMethod("LoadByColumn").MakeGenericMethod(childType);
                // Children are reloaded from the database rather than read from the object's
                // lists, and each is deleted depth-first. This removes rows that reference this
                // one before this row is deleted.
                foreach (object child in (IList)loadByColumn.Invoke(this, new[] { fk.ColumnName, key }))
                    count += DeleteGraph(child);
            }
            // Selects Delete<T>(T entity) in the same way SaveObject selects Save. The count sums
            // every row, so a parent with two children that each have one child gives 5 when every
            // delete reports 1.
            MethodInfo delete = typeof(ObjectCrud).GetMethods().First(o => o.Name == "Delete" && o.IsGenericMethod && !o.GetParameters()[0].ParameterType.IsGenericType);
            count += (int)delete.MakeGenericMethod(type).Invoke(this, new[] { entity });
            return count;
        }

        /// <summary>Loads a parent or a child list property that is not loaded yet, sets it and returns it.</summary>
        public TC GetLazyValue<T, TC>(T currentObject, Expression<Func<T, TC>> propertyLambda) where T : class, new() where TC : class, new()
        {
            // Accepts o => o.Prop, or the same wrapped in a conversion, which arrives as a
            // UnaryExpression around the member.
            var member = propertyLambda.Body as MemberExpression;
            if (member == null && propertyLambda.Body is UnaryExpression)
                member = ((UnaryExpression)propertyLambda.Body).Operand as MemberExpression;
            var property = member == null ? null : member.Member as PropertyInfo;
            if (property == null)
                throw new ArgumentException("The expression must select a property", "propertyLambda");
            object current = property.GetValue(currentObject, null);
            // A value already loaded is returned without a query.
            if (current != null)
                return (TC)current;
            Table table = Map(currentObject.GetType());
            object value = null;
            // A generic list property is filled with the children whose foreign key column equals
            // this object's key.
            if (typeof(IList).IsAssignableFrom(property.PropertyType) && property.PropertyType.IsGenericType)
            {
                Type childType = property.PropertyType.GetGenericArguments()[0];
                Field fk = Map(childType).Fields.FirstOrDefault(o => o.ForeignKeyTable == table);
                if (fk != null)
                {
                    MethodInfo loadByColumn = typeof(ObjectCrud).GetMethod("LoadByColumn").MakeGenericMethod(childType);
                    value = loadByColumn.Invoke(this, new[] { fk.ColumnName, GetFieldValue(KeyOf(table), currentObject) });
                }
            }
            else
            {
                // Finds the field for the parent property, then another field on the same column
                // whose property differs from it; that field holds the key.
                Field fk = table.Fields.FirstOrDefault(o => o.PropertyInfo == property || (o.PropertyInfo != null && o.PropertyInfo.Name == property.Name && o.ForeignKeyTable != null));
                Field scalar = fk == null ? null : table.Fields.FirstOrDefault(o => o.ColumnName == fk.ColumnName && o.PropertyInfo != null && o.PropertyInfo != fk.PropertyInfo);
                if (scalar != null)
                {
                    object key = GetFieldValue(scalar, currentObject);
                    if (!IsDefault(key))
                    {
                        // Picks the LoadOne overload with one object parameter, the primary key
                        // load.
                        MethodInfo loadOne = typeof(ObjectCrud).GetMethods().First(o => o.Name == "LoadOne" && o.IsGenericMethod && o.GetParameters().Length == 1 && o.GetParameters()[0].ParameterType == typeof(object));
                        value = loadOne.MakeGenericMethod(property.PropertyType).Invoke(this, new[] { key });
                    }
                }
            }
            // Only a loaded value is stored. When nothing loads, null is returned and the property
            // stays unloaded.
            if (value != null)
                property.SetValue(currentObject, value, null);
            return (TC)value;
        }

        #endregion

        #region Stored procedures

        public List<T> LoadFromSproc<T>(string storedProcedureName) where T : class, new()
        {
            // Result columns are matched to fields exactly as in ToObject.
            return ToObjects<T>(_sprocs.LoadFromSproc(storedProcedureName));
        }

        public List<T> LoadFromSproc<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new()
        {
            return ToObjects<T>(_sprocs.LoadFromSproc(storedProcedureName, parameters));
        }

        public List<T> LoadFromSprocWithChildren<T>(string storedProcedureName) where T : class, new()
        {
            // Each procedure row is loaded again with its graph by its key.
            return LoadFromSproc<T>(storedProcedureName).Select(o => LoadWithChildren(o)).ToList();
        }

        public List<T> LoadFromSprocWithChildren<T>(string storedProcedureName, Dictionary<string, object> parameters) where T : class, new()
        {
            return LoadFromSproc<T>(storedProcedureName, parameters).Select(o => LoadWithChildren(o)).ToList();
        }

        #endregion

        #region Tables from classes

        private List<Table> Tables(Assembly assembly, string namespaceName)
        {
            // Every namespace method uses the mapper's SortDependencies order for creating or
            // upgrading.
            return _mapper.SortDependencies(_mapper.MapTablesFromNamespace(assembly, namespaceName).ToList());
        }

        private void ExecuteAll(IEnumerable<string> statements)
        {
            foreach (string sql in statements)
            {
                // Null or blank statements are skipped, and each statement is executed on its own.
                if (!string.IsNullOrWhiteSpace(sql))
                    _provider.ExecuteNonQuery(sql);
            }
        }

        private void CreateTable(Table table)
        {
            // The provider's statements include the sequence and trigger of an identity key where it needs them.
            ExecuteAll(_provider.GetCreateTableSql(table));
            // Indexes are created only when the provider implements IIndexProvider. The index SQL
            // gets table.TableName, not the full name.
            var indexProvider = _provider as IIndexProvider;
            if (indexProvider != null)
            {
                foreach (Index index in table.Indexes)
                    ExecuteAll(new[] { indexProvider.GetCreateIndexSql(table.TableName, index) });
            }
        }

        public void CreateTableFromClass<T>() where T : class, new()
        {
            CreateTable(Map(typeof(T)));
        }

        public void CreateTablesFromNamespace(Assembly assembly, string namespaceName)
        {
            foreach (Table table in Tables(assembly, namespaceName))
            {
                // Existing tables are left unchanged; no columns are added here.
                if (!_provider.TableExists(table.TableName))
                    CreateTable(table);
            }
        }

        public void Setup(Assembly assembly, string namespaceName)
        {
            // Same as SynchronizeNamespaceStructure, so missing columns of existing tables are
            // added too.
            SynchronizeNamespaceStructure(assembly, namespaceName);
        }

        public void Setup(List<Table> tables)
        {
            // Only tables that do not exist are created. Existing ones keep their columns.
            foreach (Table table in _mapper.SortDependencies(tables))
            {
                if (!_provider.TableExists(table.TableName))
                    CreateTable(table);
            }
        }

        /// <summary>The mapped columns that the table in the database lacks.</summary>
        private List<Field> MissingColumns(Table table)
        {
            // The database's tables are read on every call and matched by name without case. A
            // table not found gives an empty list.
            Table existing = _provider.GetDatabaseTables().FirstOrDefault(o => string.Equals(o.TableName, table.TableName, StringComparison.OrdinalIgnoreCase));
            if (existing == null)
                return new List<Field>();
            var missing = new List<Field>();
            foreach (Field field in table.Fields)
            {
                // Fields that share a column name are listed once, keeping the first one.
                if (!existing.Fields.Any(o => string.Equals(o.ColumnName, field.ColumnName, StringComparison.OrdinalIgnoreCase))
                    && !missing.Any(o => o.ColumnName == field.ColumnName))
                    missing.Add(field);
            }
            return missing;
        }

        private void Synchronize(Table table)
        {
            if (!_provider.TableExists(table.TableName))
            {
                CreateTable(table);
                return;
            }
            // Missing columns are added one statement each. Existing columns are never changed or
            // dropped.
            foreach (Field field in MissingColumns(table))
                _provider.ExecuteNonQuery(_provider.GetAddColumnSql(table, field));
        }

        public void SynchronizeTableStructure<T>() where T : class, new()
        {
            Synchronize(Map(typeof(T)));
        }

        public void SynchronizeNamespaceStructure(Assembly assembly, string namespaceName)
        {
            foreach (Table table in Tables(assembly, namespaceName))
                Synchronize(table);
        }

        public string GenerateNamespaceSql(Assembly assembly, string namespaceName)
        {
            // Only returns SQL text; nothing is executed.
            return _provider.GetCreateTablesSql(Tables(assembly, namespaceName));
        }

        public string GenerateUpgradeTableSql(Type type)
        {
            return GenerateUpgradeTablesSql(new List<Table> { Map(type) });
        }

        public string GenerateUpgradeNamespaceSql(Assembly assembly, string namespaceName)
        {
            return GenerateUpgradeTablesSql(Tables(assembly, namespaceName));
        }

        /// <summary>CREATE TABLE for the tables the database lacks, ADD COLUMN for the columns it lacks.</summary>
        public string GenerateUpgradeTablesSql(List<Table> updatedTables)
        {
            var newTables = new List<Table>();
            var newColumns = new Dictionary<Table, IEnumerable<Field>>();
            // Nothing is executed, but the existence and column checks still read the database.
            foreach (Table table in _mapper.SortDependencies(updatedTables))
            {
                if (!_provider.TableExists(table.TableName))
                {
                    newTables.Add(table);
                    continue;
                }
                List<Field> missing = MissingColumns(table);
                if (missing.Count > 0)
                    newColumns.Add(table, missing);
            }
            return _provider.GetUpdateTablesSql(newTables, newColumns);
        }

        /// <summary>
        /// A table named after the enum with the columns Id and Name, holding one row per value.
        /// With oneTimeSync a table that already has rows is left as it is.
        /// </summary>
        public void SyncTableFromEnum(Type enumType, bool oneTimeSync)
        {
            if (!enumType.IsEnum)
                throw new ArgumentException("Not an enum: " + enumType.Name, "enumType");
            // The table is built in memory under the mapper's default schema: an assigned int key
            // Id and a Name string of the default length.
            var table = new Table { TableName = enumType.Name, Singular = enumType.Name, ClassName = enumType.Name, Schema = _mapper.DefaultSchema };
            table.Fields.Add(new Field { ColumnName = "Id", Table = table, IsPrimaryKey = true, KeyType = PrimaryKeyType.Assign, FieldType = typeof(int), DatabaseType = System.Data.DbType.Int32 });
            table.Fields.Add(new Field { ColumnName = "Name", Table = table, FieldType = typeof(string), DatabaseType = _provider.GetDbTypeForClrType(typeof(string)), Length = _mapper.DefaultStringLength });
            if (!_provider.TableExists(table.TableName))
                CreateTable(table);
            else if (oneTimeSync && _provider.RecordExists("SELECT 1 FROM " + FullName(table)))
                return;
            foreach (object value in Enum.GetValues(enumType))
            {
                // For example, a member Red = 3 becomes the row (3, "Red"). An existing row with
                // that Id gets its Name updated, and otherwise a row is inserted. Rows for values
                // no longer in the enum are never removed.
                int id = Convert.ToInt32(value);
                string name = Enum.GetName(enumType, value);
                var key = new Dictionary<string, object> { { "Id", id } };
                if (_provider.RecordExists("SELECT 1 FROM " + FullName(table) + " " + Common.ParametersToWhereClause(_provider, key), key))
                    _tableCrud.Update(FullName(table), "Id", id, new Dictionary<string, object> { { "Name", name } });
                else
                    _tableCrud.Insert(table, new Dictionary<string, object> { { "Id", id }, { "Name", name } });
            }
        }

        #endregion
    }
}

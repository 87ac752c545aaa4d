/*
 * Builds table maps from classes by reflection and caches them by type in ObjectMap, then serves
 * them for schema work and queries. CreateClassMap makes two passes over a class's properties: the
 * first adds simple and composed columns and picks the key, and the second adds foreign keys for
 * parent properties and child lists. That second pass calls GetObjectMap for the related classes,
 * which may recurse. Hand-set rules in _compositions, _parents and _children shape later builds,
 * so setting one drops the cached map. Database tables are cached apart in _databaseMap, and maps
 * can be saved to and loaded from XML.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Maps classes to tables by convention: a class is a table, a simple property a column, the
    /// property named DefaultPrimaryKeyName (or ClassName + it) the key, a property of a mapped class a
    /// parent (foreign key ParentName + key name) and a List of a mapped class its children.
    /// </summary>
    public class AutoMap : IAutoMap
    {
        /// <summary>
        /// Supplies column types for CLR types and, through the interfaces it may also implement,
        /// identity keys, indexes and the database's own tables.
        /// </summary>
        private readonly IDatabaseProvider _provider;
        /// <summary>
        /// Database tables by name, matched case-insensitively, filled all at once by
        /// GetTableNameMap on its first miss.
        /// </summary>
        private readonly Dictionary<string, Table> _databaseMap = new Dictionary<string, Table>(StringComparer.OrdinalIgnoreCase);
        /// <summary>
        /// Hand-set relation rules keyed by "Namespace.Class.Property" from Key; ClearMappings
        /// leaves them in place.
        /// </summary>
        private readonly Dictionary<string, string> _parents = new Dictionary<string, string>();
        private readonly Dictionary<string, string> _children = new Dictionary<string, string>();
        private readonly HashSet<string> _compositions = new HashSet<string>();

        public AutoMap(IDatabaseProvider provider)
        {
            _provider = provider;
            ObjectMap = new Dictionary<Type, Table>();
            MaintenanceFields = new List<MaintenanceField>();
            DefaultStringLength = 255;
            DefaultPrimaryKeyName = "Id";
            SetDefaults = true;
        }

        #region Properties

        public string DefaultSchema { get; set; }
        public Dictionary<Type, Table> ObjectMap { get; set; }
        public bool SetDefaults { get; set; }
        public bool FillInMaintenanceFields { get; set; }
        public List<MaintenanceField> MaintenanceFields { get; set; }
        public bool PluralTableNames { get; set; }
        public int DefaultStringLength { get; set; }
        public string DefaultPrimaryKeyName { get; set; }

        public IEnumerable<Table> MappedTables
        {
            get { return ObjectMap.Values; }
        }

        #endregion

        #region Type rules

        internal static bool IsSimpleType(Type type)
        {
            // Nullable types count by their underlying type, so int? is as simple as int.
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            return underlying.IsPrimitive || underlying.IsEnum
                   || underlying == typeof(string) || underlying == typeof(DateTime) || underlying == typeof(decimal)
                   || underlying == typeof(Guid) || underlying == typeof(byte[]) || underlying == typeof(TimeSpan)
                   || underlying == typeof(char[]);
        }

        /// <summary>A class that can be a table: not a string, array, collection, generic or ignored class.</summary>
        internal static bool IsMappableClass(Type type)
        {
            // GetConstructor with no types finds only a public parameterless constructor, so
            // classes without one are never tables; names containing '<' and namespaces starting
            // with System are excluded too.
            return type.IsClass && !type.IsAbstract && type != typeof(string) && !type.IsArray && !type.IsGenericType
                   && !typeof(IEnumerable).IsAssignableFrom(type) && type.GetConstructor(Type.EmptyTypes) != null
                   && !type.Name.Contains("<") && (type.Namespace == null || !type.Namespace.StartsWith("System"))
                   && !type.GetCustomAttributes(typeof(IgnoreClassAttribute), true).Any();
        }

        private static bool HasAttribute<TA>(PropertyInfo property)
        {
            return ReflectionHelper.GetAttributes(property).OfType<TA>().Any();
        }

        /// <summary>
        /// Joins the type's full name and the property name, as in "Shop.Order.Customer".
        /// </summary>
        private static string Key(Type type, string propertyName)
        {
            return type.FullName + "." + propertyName;
        }

        private string Pluralize(string name)
        {
            return PluralTableNames ? Pluralization.MakePlural(name) : name;
        }

        #endregion

        #region Class maps

        public Table GetObjectMap(Type type)
        {
            Table table;
            // A cached map is returned as it is, even while it is still being built further up the
            // call stack.
            if (ObjectMap.TryGetValue(type, out table))
                return table;
            return CreateClassMap(type);
        }

        public bool ObjectMapExists(Type type)
        {
            return ObjectMap.ContainsKey(type);
        }

        public Table CreateClassMap(Type type)
        {
            var table = new Table
            {
                TableName = Pluralize(type.Name),
                Singular = type.Name,
                ClassName = type.Name,
                ClassType = type,
                Schema = DefaultSchema
            };
            // Registering the table before reading any property lets a related class that refers
            // back to this one get this same table from GetObjectMap instead of recursing without
            // end.
            ObjectMap[type] = table;

            //Columns first, so that a class referring back to this one finds its key
            foreach (PropertyInfo property in ReflectionHelper.GetProperties(type))
            {
                // Only read-write properties that aren't indexers and carry no IgnoreColumn become
                // columns.
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0 || HasAttribute<IgnoreColumnAttribute>(property))
                    continue;
                // Boolean IsNew and IsDirty properties track object state and are kept on the
                // table, not as columns.
                if ((property.Name == "IsNew" || property.Name == "IsDirty") && property.PropertyType == typeof(bool))
                {
                    if (property.Name == "IsNew") table.IsNew = property; else table.IsDirty = property;
                    continue;
                }
                if (IsSimpleType(property.PropertyType))
                {
                    table.Fields.Add(CreateField(table, property, null));
                }
                else if (HasAttribute<CompositionAttribute>(property) || _compositions.Contains(Key(type, property.Name)))
                {
                    // A composed property is flattened: each of its simple read-write properties
                    // becomes a column of this table, named after the inner property and linked
                    // back through CompositionProperty.
                    foreach (PropertyInfo inner in ReflectionHelper.GetProperties(property.PropertyType))
                    {
                        if (inner.CanRead && inner.CanWrite && IsSimpleType(inner.PropertyType) && !HasAttribute<IgnoreColumnAttribute>(inner))
                            table.Fields.Add(CreateField(table, inner, property));
                    }
                }
            }

            //The key: DefaultPrimaryKeyName or ClassName + DefaultPrimaryKeyName, unless composite keys are marked
            if (!table.HasCompositeKeys)
            {
                // The exact key name wins over the class-prefixed one, so for class Order with key
                // name Id a column Id is chosen before OrderId; composed columns never become
                // keys.
                Field key = table.Fields.FirstOrDefault(o => o.CompositionProperty == null && string.Equals(o.ColumnName, DefaultPrimaryKeyName, StringComparison.OrdinalIgnoreCase))
                            ?? table.Fields.FirstOrDefault(o => o.CompositionProperty == null && string.Equals(o.ColumnName, type.Name + DefaultPrimaryKeyName, StringComparison.OrdinalIgnoreCase));
                if (key != null)
                {
                    // A found key never allows null and gets its kind of key generation from its
                    // type.
                    key.IsPrimaryKey = true;
                    key.AllowDbNull = false;
                    key.KeyType = GetKeyType(key.FieldType);
                }
            }

            // Indexes come only from attributes here; MapIndexesForTables can later replace them
            // with the database's own.
            foreach (Index index in GetIndexes(type, table))
                table.Indexes.Add(index);

            //Parents and children
            foreach (PropertyInfo property in ReflectionHelper.GetProperties(type))
            {
                // This second pass runs after the key is set, so a child list can use this table's
                // key; composed and ignored properties were handled or skipped in the first pass.
                if (!property.CanRead || !property.CanWrite || HasAttribute<IgnoreColumnAttribute>(property) || HasAttribute<CompositionAttribute>(property) || _compositions.Contains(Key(type, property.Name)))
                    continue;
                if (IsMappableClass(property.PropertyType))
                {
                    // May build the parent map now; in a cycle it gets the cached, partly built
                    // table.
                    Table parentTable = GetObjectMap(property.PropertyType);
                    // Without a parent key there is nothing to refer to, so the property maps to
                    // no column.
                    if (parentTable.PrimaryKey == null)
                        continue;
                    // Defaults to the property name plus the key name, so a Customer property
                    // gives CustomerId.
                    string columnName = GetParentKeyName(property);
                    // A field added earlier by the parent's child list, still without a property,
                    // is this same column, so it only gains this property.
                    Field added = table.Fields.FirstOrDefault(o => o.ForeignKeyTable == parentTable && o.PropertyInfo == null && string.Equals(o.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
                    if (added != null)
                    {
                        //Set by the parent's child list while this class was being mapped
                        added.PropertyInfo = property;
                        continue;
                    }
                    // A simple column of the same name, such as an int CustomerId property, lends
                    // the foreign key its exact spelling and its nullability; without one the
                    // foreign key allows null.
                    Field scalar = table.Fields.FirstOrDefault(o => string.Equals(o.ColumnName, columnName, StringComparison.OrdinalIgnoreCase) && o.ForeignKeyTable == null);
                    var field = new Field
                    {
                        ColumnName = scalar != null ? scalar.ColumnName : columnName,
                        Table = table,
                        PropertyInfo = property,
                        ForeignKeyTable = parentTable,
                        FieldType = parentTable.PrimaryKey.FieldType,
                        DatabaseType = parentTable.PrimaryKey.DatabaseType,
                        Length = parentTable.PrimaryKey.Length,
                        AllowDbNull = scalar == null || scalar.AllowDbNull
                    };
                    table.Fields.Add(field);
                }
                else if (property.PropertyType.IsGenericType && typeof(IList).IsAssignableFrom(property.PropertyType))
                {
                    // The first generic argument of the list is the child class, so
                    // List<OrderLine> on Order makes OrderLine the child.
                    Type childType = property.PropertyType.GetGenericArguments()[0];
                    if (!IsMappableClass(childType) || table.PrimaryKey == null)
                        continue;
                    Table childTable = GetObjectMap(childType);
                    string columnName = GetChildKeyName(property);
                    // A child that already has any foreign key to this table, such as one from its
                    // own parent property, gets no second one.
                    if (childTable.Fields.Any(o => o.ForeignKeyTable == table))
                        continue;
                    // The column is added to the child with no property behind it and, as in the
                    // parent case, takes the spelling and nullability of an existing column with
                    // the same name.
                    Field scalar = childTable.Fields.FirstOrDefault(o => string.Equals(o.ColumnName, columnName, StringComparison.OrdinalIgnoreCase));
                    childTable.Fields.Add(new Field
                    {
                        ColumnName = scalar != null ? scalar.ColumnName : columnName,
                        Table = childTable,
                        ForeignKeyTable = table,
                        FieldType = table.PrimaryKey.FieldType,
                        DatabaseType = table.PrimaryKey.DatabaseType,
                        Length = table.PrimaryKey.Length,
                        AllowDbNull = scalar == null || scalar.AllowDbNull
                    });
                }
            }
            return table;
        }

        private Field CreateField(Table table, PropertyInfo property, PropertyInfo compositionProperty)
        {
            Type type = property.PropertyType;
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            // Nullability follows the CLR type: int gives NOT NULL, while int? and string allow
            // null, and a Nullable attribute allows null on any type; the database type comes from
            // the provider for the underlying type.
            var field = new Field
            {
                ColumnName = property.Name,
                Table = table,
                PropertyInfo = property,
                CompositionProperty = compositionProperty,
                FieldType = type,
                DatabaseType = _provider.GetDbTypeForClrType(underlying),
                AllowDbNull = !underlying.IsValueType || Nullable.GetUnderlyingType(type) != null || HasAttribute<NullableAttribute>(property),
                IsCompositeKey = HasAttribute<CompositeKeyAttribute>(property),
                Unique = HasAttribute<UniqueAttribute>(property)
            };
            // Composite key parts never allow null, whatever their type.
            if (field.IsCompositeKey)
                field.AllowDbNull = false;
            // Only when SetDefaults is on; otherwise the length stays unset until
            // SetDefaultStringLength fills it.
            if (underlying == typeof(string) && SetDefaults)
                field.Length = DefaultStringLength;
            // Only the first Caption and the first DefaultValue attribute count.
            var caption = ReflectionHelper.GetAttributes(property).OfType<CaptionAttribute>().FirstOrDefault();
            if (caption != null)
                field.Caption = caption.Caption;
            var defaultValue = ReflectionHelper.GetAttributes(property).OfType<KellermanSoftware.NetDataAccessLayer.Attributes.DefaultValueAttribute>().FirstOrDefault();
            if (defaultValue != null)
                field.DefaultValue = defaultValue.DefaultValue;
            return field;
        }

        private PrimaryKeyType GetKeyType(Type type)
        {
            Type underlying = Nullable.GetUnderlyingType(type) ?? type;
            // Guid keys are Guid, and int, long and short keys are Identity when the provider
            // implements IIdentity and Increment otherwise; any other type, such as a string key,
            // is Assign.
            if (underlying == typeof(Guid))
                return PrimaryKeyType.Guid;
            if (underlying == typeof(int) || underlying == typeof(long) || underlying == typeof(short))
            {
                if (_provider is IIdentity)
                    return PrimaryKeyType.Identity;
                return PrimaryKeyType.Increment;
            }
            return PrimaryKeyType.Assign;
        }

        private static IEnumerable<Index> GetIndexes(Type type, Table table)
        {
            // Enumerated lazily, so it sees the fields present when CreateClassMap walks it after
            // the first pass.
            foreach (Field field in table.Fields.Where(o => o.PropertyInfo != null))
            {
                foreach (ColumnIndexAttribute attribute in ReflectionHelper.GetAttributes(field.PropertyInfo).OfType<ColumnIndexAttribute>())
                {
                    // Makes one single-column index for each ColumnIndex attribute, named
                    // IX_Table_Column when no name is given, such as IX_Orders_CustomerId.
                    var index = new Index
                    {
                        IndexName = string.IsNullOrEmpty(attribute.IndexName) ? string.Format("IX_{0}_{1}", table.TableName, field.ColumnName) : attribute.IndexName,
                        IsUnique = attribute.IsUnique,
                        IsColumnIndex = true
                    };
                    index.IndexColumns.Add(new IndexColumn { ColumnName = field.ColumnName, IsAscending = attribute.IsAscending });
                    yield return index;
                }
            }
            foreach (TableIndexAttribute attribute in type.GetCustomAttributes(typeof(TableIndexAttribute), true))
            {
                var index = new Index { IndexName = attribute.IndexName, IsUnique = attribute.IsUnique, WhereClause = attribute.WhereClause };
                // The column list is split on commas and then each entry on a space, so "Name,
                // Date DESC" gives Name ascending and Date descending; anything but DESC is
                // ascending.
                foreach (string column in attribute.CommaDelimitedListOfColumns.Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string[] parts = column.Trim().Split(' ');
                    index.IndexColumns.Add(new IndexColumn { ColumnName = parts[0], IsAscending = parts.Length < 2 || !parts[1].Equals("DESC", StringComparison.OrdinalIgnoreCase) });
                }
                yield return index;
            }
        }

        public void SetDefaultStringLength(Table table)
        {
            foreach (Field field in table.Fields)
            {
                // Fills only string fields whose length is unset or not positive; lengths already
                // set stay.
                if (field.FieldType == typeof(string) && (field.Length == null || field.Length <= 0))
                    field.Length = DefaultStringLength;
            }
        }

        public Table GetSqlMap(Type type, string sql, Dictionary<string, object> record)
        {
            return GetObjectMap(type);
        }

        public List<Table> GetTablesMap()
        {
            return ObjectMap.Values.ToList();
        }

        public List<Table> GetAssociatedTables(Type type)
        {
            Table table = GetObjectMap(type);
            var result = new List<Table>();
            // Parents come first, from the foreign key fields, then child tables from the child
            // list properties, with each table listed once.
            foreach (Field field in table.Fields.Where(o => o.ForeignKeyTable != null))
            {
                if (!result.Contains(field.ForeignKeyTable))
                    result.Add(field.ForeignKeyTable);
            }
            foreach (PropertyInfo property in ReflectionHelper.GetChildProperties(type, this))
            {
                Table child = GetObjectMap(property.PropertyType.GetGenericArguments()[0]);
                if (!result.Contains(child))
                    result.Add(child);
            }
            return result;
        }

        public string GetFirstStringColumn(Table table)
        {
            // The first string column in field order that isn't the key, or null when there is
            // none.
            Field field = table.Fields.FirstOrDefault(o => o.FieldType == typeof(string) && !o.IsPrimaryKey);
            return field == null ? null : field.ColumnName;
        }

        /// <summary>Parents first, so that a table is created after the tables its foreign keys refer to.</summary>
        public List<Table> SortDependencies(List<Table> tables)
        {
            var sorted = new List<Table>();
            // visiting marks every table entered, so a cycle of foreign keys ends instead of
            // recursing forever. For example, Orders referring to Customers makes Visit(Orders)
            // place Customers first and then Orders.
            var visiting = new HashSet<Table>();
            foreach (Table table in tables)
                Visit(table, tables, sorted, visiting);
            return sorted;
        }

        private static void Visit(Table table, List<Table> tables, List<Table> sorted, HashSet<Table> visiting)
        {
            // A table already placed or already entered returns at once, so within a cycle the
            // table entered first is added last.
            if (sorted.Contains(table) || !visiting.Add(table))
                return;
            foreach (Field field in table.Fields.Where(o => o.ForeignKeyTable != null && o.ForeignKeyTable != table))
            {
                // Parents are matched by table name among the given tables only; a parent outside
                // the list isn't added.
                Table parent = tables.FirstOrDefault(o => o.TableName == field.ForeignKeyTable.TableName);
                if (parent != null)
                    Visit(parent, tables, sorted, visiting);
            }
            // Added only after all its parents, which gives the parents-first order.
            sorted.Add(table);
        }

        #endregion

        #region Namespaces

        public IList<Table> MapTablesFromNamespace(string namespaceName)
        {
            // GetCallingAssembly gives the assembly of the code that called this overload, so
            // classes are looked for there and not in this library.
            return MapTablesFromNamespace(Assembly.GetCallingAssembly(), namespaceName);
        }

        public IList<Table> MapTablesFromNamespace(Type type)
        {
            return MapTablesFromNamespace(type.Assembly, type.Namespace);
        }

        public IList<Table> MapTablesFromNamespace(Assembly assembly, string namespaceName)
        {
            var tables = new List<Table>();
            foreach (Type type in ReflectionHelper.GetListOfClassesFromAssembly(assembly, namespaceName))
            {
                // Only classes that IsMappableClass accepts become tables; other classes in the
                // namespace are passed over.
                if (IsMappableClass(type))
                    tables.Add(GetObjectMap(type));
            }
            return tables;
        }

        public bool VerifyNamespace(string namespaceName)
        {
            // True for a namespace with no mappable classes, since All holds on an empty list.
            return MapTablesFromNamespace(Assembly.GetCallingAssembly(), namespaceName).All(o => VerifyMap(o.ClassType));
        }

        /// <summary>True when the class maps to a table with a key and at least one column.</summary>
        public bool VerifyMap(Type type)
        {
            Table table = GetObjectMap(type);
            return table.Fields.Count > 0 && (table.PrimaryKey != null || table.HasCompositeKeys);
        }

        #endregion

        #region Relations set by hand

        public void SetComposition(Type type, string propertyName)
        {
            // Only this type's cached map is dropped, so the next GetObjectMap rebuilds it under
            // the new rule; maps of other types that were already built keep what they had.
            _compositions.Add(Key(type, propertyName));
            ObjectMap.Remove(type);
        }

        public void SetParent(Type type, string propertyName, string foreignKeyName)
        {
            _parents[Key(type, propertyName)] = foreignKeyName;
            ObjectMap.Remove(type);
        }

        public void SetChild(Type type, string propertyName, string foreignKeyName)
        {
            _children[Key(type, propertyName)] = foreignKeyName;
            ObjectMap.Remove(type);
        }

        /// <summary>The foreign key column of a parent property: set by SetParent, else the property name plus the key name.</summary>
        public string GetParentKeyName(PropertyInfo property)
        {
            string name;
            // A rule is found under the declaring type or under the type the property was read
            // through, so a rule set on either a base class or a subclass applies.
            if (_parents.TryGetValue(Key(property.DeclaringType, property.Name), out name) || _parents.TryGetValue(Key(property.ReflectedType, property.Name), out name))
                return name;
            return property.Name + DefaultPrimaryKeyName;
        }

        /// <summary>The foreign key column in the child table of a child list: set by SetChild, else the parent class name plus the key name.</summary>
        public string GetChildKeyName(PropertyInfo property)
        {
            string name;
            if (_children.TryGetValue(Key(property.DeclaringType, property.Name), out name) || _children.TryGetValue(Key(property.ReflectedType, property.Name), out name))
                return name;
            // ReflectedType is the class the property was read from, so Order.Lines gives OrderId.
            return property.ReflectedType.Name + DefaultPrimaryKeyName;
        }

        #endregion

        #region Database maps

        /// <summary>The map of a mapped class with that table name, else the table as the database describes it.</summary>
        public Table GetTableNameMap(string tableName)
        {
            // Class maps win over the database and are matched case-insensitively by table name.
            Table table = ObjectMap.Values.FirstOrDefault(o => string.Equals(o.TableName, tableName, StringComparison.OrdinalIgnoreCase));
            if (table != null)
                return table;
            if (_databaseMap.TryGetValue(tableName, out table))
                return table;
            // On a miss every table the provider reports is loaded and cached at once, with key
            // types set the same way as for classes; a key with no type is Assign.
            foreach (Table dbTable in _provider.GetDatabaseTables())
            {
                Field key = dbTable.PrimaryKey;
                if (key != null)
                    key.KeyType = key.FieldType == null ? PrimaryKeyType.Assign : GetKeyType(key.FieldType);
                _databaseMap[dbTable.TableName] = dbTable;
            }
            if (_databaseMap.TryGetValue(tableName, out table))
                return table;
            // A name found in neither the classes nor the database throws ArgumentException.
            throw new ArgumentException("Table not found: " + tableName);
        }

        public void ClearDatabaseMappings()
        {
            _databaseMap.Clear();
        }

        public void ClearMappings()
        {
            // Drops both caches but keeps the hand-set composition, parent and child rules.
            ObjectMap.Clear();
            _databaseMap.Clear();
        }

        public void MapIndexesForTables(List<Table> tables)
        {
            // Providers without IIndexProvider leave indexes as they are; otherwise each table's
            // list is replaced, including indexes made from attributes.
            var indexProvider = _provider as IIndexProvider;
            if (indexProvider == null)
                return;
            foreach (Table table in tables)
                table.Indexes = indexProvider.GetIndexesForTable(table.TableName);
        }

        public void MapForeignKeyConstraintsForTables(List<Table> tableList)
        {
            foreach (ForeignKeyConstraint constraint in _provider.GetAllForeignKeyConstraints())
            {
                // All names are matched case-insensitively; a constraint whose table, parent or
                // column isn't in the list is skipped.
                Table table = tableList.FirstOrDefault(o => string.Equals(o.TableName, constraint.TableName, StringComparison.OrdinalIgnoreCase));
                Table parent = tableList.FirstOrDefault(o => string.Equals(o.TableName, constraint.ParentTableName, StringComparison.OrdinalIgnoreCase));
                Field field = table == null ? null : table.Fields.FirstOrDefault(o => string.Equals(o.ColumnName, constraint.ColumnName, StringComparison.OrdinalIgnoreCase));
                if (field == null || parent == null)
                    continue;
                field.ForeignKeyTable = parent;
                field.ForeignKeyUpdateAction = constraint.UpdateAction;
                field.ForeignKeyDeleteAction = constraint.DeleteAction;
            }
        }

        #endregion

        #region Saving the map

        /// <summary>Writes the class maps as XML.</summary>
        public void SaveObjectMap(string filePath)
        {
            // Each table is wrapped with the names of its fields' properties, composition
            // properties and foreign key tables, which LoadObjectMap uses to link them again;
            // File.Create replaces any existing file.
            var saved = ObjectMap.Values.Select(o => new SavedTable(o)).ToList();
            var serializer = new XmlSerializer(typeof(List<SavedTable>));
            using (var stream = File.Create(filePath))
            {
                serializer.Serialize(stream, saved);
            }
        }

        /// <summary>Reads class maps written by SaveObjectMap; they replace the maps of those classes.</summary>
        public void LoadObjectMap(string filePath)
        {
            var serializer = new XmlSerializer(typeof(List<SavedTable>));
            List<SavedTable> saved;
            using (var stream = File.OpenRead(filePath))
            {
                saved = (List<SavedTable>)serializer.Deserialize(stream);
            }
            // Tables whose class type didn't come back are dropped, and all the rest are cached
            // before any Restore runs, so their foreign keys can find each other.
            var tables = saved.Where(o => o.Table.ClassType != null).ToList();
            foreach (SavedTable item in tables)
                ObjectMap[item.Table.ClassType] = item.Table;
            foreach (SavedTable item in tables)
                item.Restore(tables.Select(o => o.Table).ToList());
        }

        /// <summary>A table map as saved: the references to properties and tables by name.</summary>
        public class SavedTable
        {
            /// <summary>
            /// XmlSerializer needs this parameterless constructor.
            /// </summary>
            public SavedTable()
            {
            }

            public SavedTable(Table table)
            {
                Table = table;
                Fields = table.Fields.Select(o => new SavedField
                {
                    ColumnName = o.ColumnName,
                    PropertyName = o.PropertyInfo == null ? null : o.PropertyInfo.Name,
                    CompositionPropertyName = o.CompositionProperty == null ? null : o.CompositionProperty.Name,
                    ForeignKeyTableName = o.ForeignKeyTable == null ? null : o.ForeignKeyTable.TableName
                }).ToList();
            }

            public Table Table { get; set; }

            public List<SavedField> Fields { get; set; }

            internal void Restore(List<Table> tables)
            {
                Type type = Table.ClassType;
                // IsNew and IsDirty are found by name alone and stay null when the class lacks
                // them.
                Table.IsNew = type.GetProperty("IsNew");
                Table.IsDirty = type.GetProperty("IsDirty");
                // Fields and saved fields are paired by position, so both lists must keep the same
                // order; surplus entries on either side are skipped.
                for (int i = 0; i < Table.Fields.Count && i < Fields.Count; i++)
                {
                    Field field = Table.Fields[i];
                    SavedField savedField = Fields[i];
                    field.Table = Table;
                    Type owner = type;
                    if (savedField.CompositionPropertyName != null)
                    {
                        field.CompositionProperty = type.GetProperty(savedField.CompositionPropertyName);
                        // The inner property is looked up on the composed type, just as the first
                        // pass of CreateClassMap took it.
                        owner = field.CompositionProperty.PropertyType;
                    }
                    if (savedField.PropertyName != null)
                        field.PropertyInfo = owner.GetProperty(savedField.PropertyName);
                    // A foreign key to a table that isn't in the same file resolves to null.
                    if (savedField.ForeignKeyTableName != null)
                        field.ForeignKeyTable = tables.FirstOrDefault(o => o.TableName == savedField.ForeignKeyTableName);
                }
            }
        }

        public class SavedField
        {
            public string ColumnName { get; set; }
            public string PropertyName { get; set; }
            public string CompositionPropertyName { get; set; }
            public string ForeignKeyTableName { get; set; }
        }

        #endregion
    }
}

/*
 * Turns the flat rows of one joined query into an object graph. LoadWithChildren opens the
 * provider connection, has LoadWithChildrenBuilder produce the SQL and a column map, loads the
 * rows as dictionaries and passes them to RecordsToObjects. Each row is split per table by
 * GetTableRecord, and an object is built only when no object of that exact type with the same
 * primary key string is already in _loadedObjects. Parent and child properties are then filled by
 * mutual recursion between LoadParentsAndChildren, LoadParent and LoadChild over the same row.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using IQToolkit;
using IQToolkit.Data.Common;

namespace KellermanSoftware.NetDataAccessLayer.LoadWithChildren
{
    public class LoadWithChildrenLogic
    {
        /// <summary>
        /// The table mapper
        /// </summary>
        private IAutoMap Mapper { get; set; }
        private IDatabaseProvider Provider { get; set; }
        /// <summary>
        /// Optional hook run once on each newly built object after its fields are set; null skips
        /// it, and reused objects do not run it again.
        /// </summary>
        private IRecordHook AfterRead { get; set; }

        /// <summary>
        /// Constructor
        /// </summary>
        public LoadWithChildrenLogic(IAutoMap mapper, IDatabaseProvider provider, IRecordHook afterRead)
        {
            Mapper = mapper;
            Provider = provider;
            AfterRead = afterRead;
        }

        /// <summary>
        /// Every object built during the current RecordsToObjects call, of any type, so each table
        /// row maps to one instance; cleared at the start and end of that call.
        /// </summary>
        readonly List<Object> _loadedObjects = new List<object>();

        public List<T> LoadWithChildren<T>() where T: class, new()
        {
            return LoadWithChildren<T>(new Dictionary<string, object>());
        }

        /// <summary>
        /// The same parms dictionary goes to the SQL builder and then to Provider.Load; no rows
        /// gives an empty list.
        /// </summary>
        public List<T> LoadWithChildren<T>(Dictionary<string, object> parms) where T: class, new()
        {
            try
            {
                Provider.OpenConnection();
                var builder = new LoadWithChildrenBuilder(Mapper, Provider);
                var fullMap = builder.BuildSqlForLoadWithChildren<T>(parms);
                string sql = fullMap.SQL;
                List<Dictionary<string, object>> records = Provider.Load(sql, parms);

                if (records.Count == 0)
                {
                    return new List<T>();
                }

                return RecordsToObjects<T>(records, fullMap);
            }
            catch (SqlException)
            {
                // A SqlException passes through unchanged; any other exception is wrapped in a
                // SqlException built from its message and the exception itself.
                throw;
            }
            catch (Exception exc)
            {
                throw new SqlException(exc.Message, exc);  
            }
        }

        public List<T> RecordsToObjects<T>(List<Dictionary<string, object>> records, LoadWithChildrenMap map) where T : class, new()
        {
            List<T> result = new List<T>();
            _loadedObjects.Clear();
            Type type = typeof(T);
            Table table = Mapper.GetObjectMap(type);
            Field primaryKey = table.PrimaryKey;

            foreach (Dictionary<string, object> record in records)
            {
                var tableRecord = GetTableRecord(map, table, record);
                object key = GetValueFromRecord(primaryKey.ColumnName, tableRecord);

                // A null, DBNull or empty key means the row holds no root entity, so the row is
                // skipped along with its parents and children.
                if (key == null || key == DBNull.Value || key.ToString() == string.Empty)
                {
                    continue;  
                }
                
                var item = GetAlreadyLoadedItem(key, type);

                if (item == null)
                {
                    item = new T();
                    FieldsToObject(tableRecord, item, table);

                    if (AfterRead != null)
                    {
                        AfterRead.ProcessRecordHook(table, item);
                    }

                    result.Add((T)item);
                    _loadedObjects.Add(item);
                }

                // Runs for reused items too, which is how a repeated root picks up the children of
                // each extra row.
                LoadParentsAndChildren(map, item, record);
            }

            _loadedObjects.Clear();
            return result;

        }

        /// <summary>
        /// Parents are filled before children; both property lists come from ReflectionHelper using
        /// the mapper.
        /// </summary>
        private void LoadParentsAndChildren(LoadWithChildrenMap map, object item, Dictionary<string, object> record)
        {
            Type itemType = item.GetType();
            var properties = ReflectionHelper.GetParentProperties(itemType, Mapper);
            foreach (PropertyInfo prop in properties)
            {
                LoadParent(map, item, record, prop);
            }

            properties = ReflectionHelper.GetChildProperties(itemType, Mapper);
            foreach (PropertyInfo prop in properties)
            {
                LoadChild(map, item, record, prop);
            }
        }

        /// <summary>
        /// Handles a list property and a single-object property alike; a null list is created, and
        /// the child found in this row is added at most once.
        /// </summary>
        private void LoadChild(LoadWithChildrenMap map, object item, Dictionary<string, object> record, PropertyInfo childProperty)
        {
            IList childList = null;

            Type itemType = childProperty.PropertyType;
            object childItem = childProperty.GetValue(item, null);
            if (childItem != null)
            {
                if (childItem is IList)
                {
                    childList = (IList) childItem;
                    itemType = childProperty.PropertyType.GetGenericArguments()[0];
                }
                else
                {
                    // A non-null value that is not a list is a single child already assigned, so
                    // nothing is set or recursed for it.
                    return;
                }   
            }

            if (childItem == null && childProperty.PropertyType.IsGenericType)
            {
                //child is a list
                itemType = childProperty.PropertyType.GetGenericArguments()[0];
                
                // Only a generic type named List`1 is created here; any other generic property
                // type throws.
                if (childProperty.PropertyType.Name.Equals("List`1"))
                {
                    Type[] types = new Type[] { itemType };
                    Type type = typeof(List<>).MakeGenericType(types);
                    childList = (IList)Activator.CreateInstance(type);
                }
                else
                {
                    throw new Exception("Generic Type not supported");
                }
                // Assigned before the child key is checked, so the property becomes an empty list
                // even when this row has no child.
                childProperty.SetValue(item, childList, null);
            }

            Table childTable = Mapper.GetObjectMap(itemType);
            Dictionary<string, object> tableRecord = GetTableRecord(map, childTable, record);

            object key = GetValueFromRecord(childTable.PrimaryKey.ColumnName, tableRecord);

            // No key for the child table in this row leaves the list or property as it is.
            if (key == null || key == DBNull.Value || key.ToString() == string.Empty)
            {
                return;
            }

            childItem = GetAlreadyLoadedItem(key, itemType);

            if (childItem == null)
            {
                childItem = Activator.CreateInstance(itemType);
                FieldsToObject(tableRecord, childItem, childTable);

                if (AfterRead != null)
                {
                    AfterRead.ProcessRecordHook(childTable, childItem);
                }

                _loadedObjects.Add(childItem);
            }

            if (childList != null)
            {
                // Contains stops a child repeated over several rows from being added twice, since
                // GetAlreadyLoadedItem hands back the same instance.
                if (!childList.Contains(childItem))
                {
                    childList.Add(childItem);
                }
            }
            else
            {
                // With no list, the property type is the child type itself and the object is
                // assigned directly.
                childProperty.SetValue(item, childItem, null);   
            }
            
            // Recurses with the same row so the child's own relations are filled from the other
            // tables' columns in it.
            LoadParentsAndChildren(map, childItem, record);
        }

        private void LoadParent(LoadWithChildrenMap map, object item, Dictionary<string, object> record, PropertyInfo parentProperty)
        {
            object parentItem = parentProperty.GetValue(item, null);
            if (parentItem != null)
            {
                //Already loaded
                return;
            }

            Table parentTable = Mapper.GetObjectMap(parentProperty.PropertyType);
            Dictionary<string, object> tableRecord = GetTableRecord(map, parentTable, record);

            object key = GetValueFromRecord(parentTable.PrimaryKey.ColumnName, tableRecord); 

            if (key == null || key == DBNull.Value || key.ToString() == string.Empty)
            {
                return;
            }

            parentItem = GetAlreadyLoadedItem(key, parentProperty.PropertyType);

            if (parentItem == null)
            {
                parentItem = Activator.CreateInstance(parentProperty.PropertyType);
                FieldsToObject(tableRecord, parentItem, parentTable);

                if (AfterRead != null)
                {
                    AfterRead.ProcessRecordHook(parentTable, parentItem);
                }

                _loadedObjects.Add(parentItem);
            }

            parentProperty.SetValue(item, parentItem, null);

            LoadParentsAndChildren(map, parentItem, record);
        }

        /// <summary>
        /// Matches on exact runtime type, not subclasses, and on the string form of the key, so an
        /// int 5 from the row matches a stored string "5". Returns null when nothing matches.
        /// </summary>
        private object GetAlreadyLoadedItem(object key, Type type)
        {
            Field primaryKey = Mapper.GetObjectMap(type).PrimaryKey;

            foreach (object objLoaded in _loadedObjects)
            {
                if (objLoaded.GetType().Equals(type))
                {
                    object value = primaryKey.PropertyInfo.GetValue(objLoaded, null);

                    if (key.ToString() == value.ToString())
                    {
                        return objLoaded;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Maps a record into an object using the AutoMap
        /// </summary>
        private void FieldsToObject(Dictionary<string, object> record, object entity, Table table)
        {
            // Last matched column name, kept for the error message below.
            string t = string.Empty;

            try
            {
                // For each row column the fields are scanned for a case-insensitive name match;
                // the field that takes the value ends the scan with break.
                foreach (string key in record.Keys)
                {
                    foreach (Field field in table.Fields)
                    {
                        if (field.ColumnName.ToLower() == key.ToLower())
                        {
                            t = field.ColumnName;

                            // A matched field with no property has nothing to set, so the column
                            // is dropped.
                            if (field.PropertyInfo == null)
                            {
                                break;
                            }

                            // Composition fields write into a nested object held by
                            // CompositionProperty, created with its parameterless constructor on
                            // first use.
                            if (field.CompositionProperty != null)
                            {
                                //We have a composition so map to the composition object
                                if (field.CompositionProperty.GetValue(entity, null) == null)
                                {
                                    field.CompositionProperty.SetValue(entity,
                                        Activator.CreateInstance(field.CompositionProperty.PropertyType), null);
                                }

                                object composition = field.CompositionProperty.GetValue(entity, null);

                                // The field belongs to another composed type, so the scan moves on
                                // to the next field with this column name.
                                if (field.PropertyInfo.ReflectedType != composition.GetType())
                                {
                                    continue;
                                }

                                if (record[key] == DBNull.Value || record[key] == null)
                                {
                                    field.PropertyInfo.SetValue(composition, null, null);
                                    break;
                                }

                                //convert the type
                                object cmpValue = Common.ChangeType(record[key], record[key].GetType(),
                                    field.PropertyInfo.PropertyType);
                                field.PropertyInfo.SetValue(composition, cmpValue, null);
                                break;
                            }

                            //No composition so map directly to object
                            if (field.PropertyInfo.ReflectedType == entity.GetType())
                            {
                                // Reached only when the field was reflected from the entity's
                                // exact type; null and DBNull set null, other values go through
                                // Common.ChangeType to the property type.
                                if (record[key] == DBNull.Value || record[key] == null)
                                {
                                    field.PropertyInfo.SetValue(entity, null, null);
                                    break;
                                }

                                //convert the type
                                object colval = Common.ChangeType(record[key], record[key].GetType(),
                                    field.PropertyInfo.PropertyType);
                                field.PropertyInfo.SetValue(entity, colval, null);
                                break;
                            }
                        }
                    }
                }

                // Runs after all columns are set, so a loaded object does not start out flagged as
                // new or changed.
                MakeOld(entity, table);
            }
            catch (Exception exc)
            {
                // Any failure, including in MakeOld, becomes a plain Exception naming the last
                // matched column and the original message.
                throw new Exception(String.Format("Could not convert {0}, {1}", t, exc.Message));
            }
        }

        /// <summary>
        /// Make an object not new/dirty
        /// </summary>
        /// <param name="original"></param>
        /// <param name="table"></param>
        private void MakeOld(object original, Table table)
        {
            if (table.IsNew != null)
            {
                if (table.IsNew.CanWrite)
                {
                    table.IsNew.SetValue(original, false, null);
                }
            }

            if (table.IsDirty != null)
            {
                if (table.IsDirty.CanWrite)
                {
                    table.IsDirty.SetValue(original, false, null);
                }
            }
        }

        /// <summary>
        /// Case-insensitive linear lookup; a missing column and a null value both return null, and
        /// callers treat both as no key.
        /// </summary>
        private static object GetValueFromRecord(string key, Dictionary<string, object> record)
        {
            foreach (KeyValuePair<string, object> pair in record)
            {
                if ((pair.Key.ToLower() == key.ToLower()))
                {
                    return pair.Value;
                }
            }
            return null;
        }

        private Dictionary<string, object> GetTableRecord(LoadWithChildrenMap map, Table table, Dictionary<string, object> record)
        {
            Dictionary<string, object> tableRecord = new Dictionary<string, object>();

            if (map == null)
            {
                #region Analyiz and Guess String
                foreach (KeyValuePair<string, object> pair in record)
                {
                    // Only keys with exactly one dot count: "Customers.Name" yields column "Name"
                    // for table Customers, while "a.b.c" or "Name" is ignored. The table part is
                    // compared case-sensitively with both the full and the plain table name.
                    string[] vals = pair.Key.Split('.');
                    if (vals.Length == 2)
                    {
                        if (vals[0] == table.GetFullTableName(Provider) || vals[0] == table.TableName)
                        {
                            if (!string.IsNullOrEmpty(vals[1]))
                            {
                                tableRecord.Add(vals[1], pair.Value);
                            }
                        }
                    }
                }
                #endregion
            }
            else
            {
                #region Using Mapping Object
                foreach (KeyValuePair<string, object> pair in record)
                {
                    //Get the mapping item for the column name as returned in the SQL statement
                    //(a server may fold an unquoted alias to lower case)
                    var mapItem = map.MappedItems.FirstOrDefault(o => o.TableName == table.TableName
                    && string.Equals(o.ColumnAlias, pair.Key, StringComparison.OrdinalIgnoreCase));

                    if (mapItem != null)
                    {
                        // Stored under the mapped column name, not the alias; Dictionary.Add
                        // throws if two aliases of this table map to the same column name.
                        tableRecord.Add(mapItem.ColumnName, pair.Value);
                    }
                }
                #endregion
            }

            return tableRecord;
        }
    }
}

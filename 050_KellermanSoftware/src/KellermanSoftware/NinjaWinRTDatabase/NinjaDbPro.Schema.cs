using KellermanSoftware.Indexing;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Feature laden database written in C#
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Gets a list of Schema definitions that are tied to objects in the storage list
        /// </summary>
        /// <returns>List of SchemaClass definitions</returns>
        public async Task<List<SchemaClass>> SchemaAsync()
        {
            // The lock is released only after the awaited load completes, so a save cannot
            // interleave with this load inside the database.
            using (lockProvider.Open())
            {
                return await core.SchemaStore.LoadSchemaAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Saves the list of Schema definitions
        /// </summary>
        /// <param name="items">List of SchemaClass definitions to save</param>
        public async Task SaveSchemaAsync(List<SchemaClass> items)
        {
            using (lockProvider.Open())
            {
                await core.SchemaStore.SaveSchemaAsync(items).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Gets a list of the stored tables with their fields and indices
        /// </summary>
        /// <returns>List of Table definitions</returns>
        public async Task<List<Table>> TablesAsync()
        {
            using (lockProvider.Open())
            {
                List<Table> tables = new List<Table>();

                // One Table is built per type key in core.TypeIds, so types without a type id are
                // not listed and an empty map yields an empty list.
                foreach (Type tableType in core.TypeIds.Keys)
                {
                    // GetColumnNamesAsync is awaited while the session lock is still held, so it
                    // runs inside this same lock scope; whether it takes the lock again is not
                    // settled by the code shown.
                    List<string> indexNames = await GetColumnNamesAsync(tableType).ConfigureAwait(false);

                    Table table = new Table();
                    table.TableType = tableType;
                    table.Fields = new List<Field>();
                    table.Indices = indexNames;

                    foreach (FieldInfo field in ReflectionCache.GetDataFields(tableType))
                    {
                        Field tableField = new Field();
                        tableField.FieldType = field.FieldType;
                        tableField.Name = field.Name;
                        table.Fields.Add(tableField);
                    }

                    // Properties are appended after fields, so a table's Fields list always holds
                    // data fields first, then data properties, in the order ReflectionCache
                    // returns them.
                    foreach (PropertyInfo property in ReflectionCache.GetDataProperties(tableType))
                    {
                        Field tableField = new Field();
                        tableField.FieldType = property.PropertyType;
                        tableField.Name = property.Name;
                        table.Fields.Add(tableField);
                    }

                    tables.Add(table);
                }

                return tables;
            }
        }
    }
}

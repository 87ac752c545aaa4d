/*
 * Adds schema handling and XML export to the database class: reading and writing stored schema
 * definitions, rebuilding table descriptions from reflection, and serializing a table's records.
 * Each public method runs inside a scope from accessLock that is disposed only after its awaited
 * work has finished.
 */
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Threading.Tasks;
namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Get the schema definitions stored in the database
        /// </summary>
        public async Task<List<SchemaClass>> GetExportSchema()
        {
            using (var scope = accessLock.CreateScope())
            {
                // The scope stays open across the await, so it covers the whole asynchronous read.
                return await schemaManager.GetSchemaAsync().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Save the schema definitions to the database
        /// </summary>
        public async Task SaveSchema(List<SchemaClass> schemas)
        {
            using (var scope = accessLock.CreateScope())
            {
                // The write is awaited inside the using block, so the scope is released only after
                // the write completes.
                await schemaManager.WriteSchemaAsync(schemas).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Get every table with its fields and indices
        /// </summary>
        public async Task<List<Table>> LoadSchema()
        {
            using (var scope = accessLock.CreateScope())
            {
                var tables = new List<Table>();

                // Only types registered in ColumnOffsets become tables, so a type with no entry
                // there is left out.
                foreach (Type tableType in databaseContext.ColumnOffsets.Keys)
                {
                    List<string> indexNames = await GetColumnsAsync(tableType).ConfigureAwait(false);

                    var table = new Table();
                    table.TableType = tableType;
                    table.Fields = new List<Field>();
                    // The index list is whatever GetColumnsAsync returns for the type.
                    table.Indices = indexNames;

                    // Fields are added before properties. A type with one mappable field and two
                    // mappable properties yields three Field entries, with the field first.
                    foreach (FieldInfo field in MetadataCache.GetMappableFields(tableType))
                    {
                        table.Fields.Add(new Field { FieldType = field.FieldType, Name = field.Name });
                    }

                    foreach (PropertyInfo property in MetadataCache.GetMappableProperties(tableType))
                    {
                        table.Fields.Add(new Field { FieldType = property.PropertyType, Name = property.Name });
                    }

                    tables.Add(table);
                }

                return tables;
            }
        }

        /// <summary>
        /// Export all records of a table as XML
        /// </summary>
        public async Task<string> ExportTableToXml<T>() where T : class, new()
        {
            using (var scope = accessLock.CreateScope())
            {
                List<T> items = await LoadAllListAsync<T>().ConfigureAwait(false);

                using (var writer = new StringWriter())
                {
                    // The serializer is built for the runtime List<T> type. An empty table still
                    // produces a root element with no items.
                    var xmlSerializer = new XmlSerializer(items.GetType());
                    xmlSerializer.Serialize(writer, items);
                    writer.Flush();
                    // The text is read before the writer is disposed at the end of the block.
                    return writer.ToString();
                }
            }
        }
    }
}

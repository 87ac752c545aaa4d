namespace KellermanSoftware.NinjaWinRTDatabase
{
    using Indices;
    using KellermanSoftware.Caching;
    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Text.RegularExpressions;
    using System.Threading;
    using System.Threading.Tasks;

    /// <summary>
    /// Lightweight .NET embedded database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Loads a single record with partial column load
        /// </summary>
        /// <typeparam name="T">The type to load</typeparam>
        /// <param name="primaryKey">The primary key to look for</param>
        /// <param name="propertiesOrFieldsToLoad">A list of properties or fields to load into the object</param>
        /// <returns>The loaded object</returns>
        public async Task<T> LoadPartialAsync<T>(long primaryKey, List<string> propertiesOrFieldsToLoad, CancellationToken token) where T : class, new()
        {
            if (token.IsCancellationRequested)
                return null;

            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                T loaded = await LoadRecordAsync<T>(primaryKey, token).ConfigureAwait(false);
                if (loaded == null)
                    return null;
                T partial = new T();
                CopyMatchingMembers(loaded, partial, typeof(T), propertiesOrFieldsToLoad);
                return partial;
            }
        }

        /// <summary>
        /// Deletes a record
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="object">The record to delete</param>
        /// <returns>1 if the deletion was successful, otherwise 0</returns>
        public async Task<int> DeleteAsync<T>(T @object) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await DeleteItemAsync(@object).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes a record by primary key
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="primaryKey">Primary key of the record to delete</param>
        /// <returns>1 if the record was successfully deleted, otherwise 0</returns>
        public async Task<int> DeleteAsync<T>(long primaryKey) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await InsertByIdAsync<T>(primaryKey).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Deletes records by primary key
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="primaryKeys">List of primary keys</param>
        /// <returns>The number of records deleted</returns>
        public async Task<int> DeleteAsync<T>(IEnumerable<long> primaryKeys) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                int deleted = 0;
                foreach (long primaryKey in primaryKeys)
                    deleted += await InsertByIdAsync<T>(primaryKey).ConfigureAwait(false);
                return deleted;
            }
        }

        /// <summary>
        /// Deletes all records within a table
        /// </summary>
        /// <typeparam name="T">The type to truncate</typeparam>
        /// <returns>The number of records deleted</returns>
        public async Task<int> TruncateAsync<T>() where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await CleanUpReferencesAsync<T>().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Counts the number of records in the DB. This is Loading the actual data, which can be slow.
        /// Consider using Count() within a Linq query for better performance.
        /// </summary>
        /// <returns>Number of records in the database</returns>
        public async Task<int> RowCountAsync<T>() where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return (await LoadAllListAsync<T>().ConfigureAwait(false)).Count;
            }
        }

        /// <summary>
        /// Backup the database to app local storage
        /// </summary>
        /// <param name="backupNumber">A numeric identifier for the backup</param>
        public async Task BackupAsync(int backupNumber)
        {
            await BackupDatabaseAsync(backupNumber).ConfigureAwait(false);
        }

        /// <summary>
        /// Restores the database from a backup. The backup will NOT be deleted after a successful restore.
        /// </summary>
        /// <param name="backupNumber">A numeric identifier for the backup</param>
        public async Task RestoreAsync(int backupNumber)
        {
            await RestoreDatabaseAsync(backupNumber).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes a backup
        /// </summary>
        /// <param name="backupNumber">An identifier for the backup</param>
        public async Task DeleteBackupAsync(int backupNumber)
        {
            await DeleteBackupDatabaseAsync(backupNumber).ConfigureAwait(false);
        }

        /// <summary>
        /// Do indexes exist for a specific type
        /// </summary>
        /// <param name="indexName">Index to search for</param>
        /// <returns>True if the index exists</returns>
        public Task<bool> IndexExistsAsync<T>(string indexName) where T : class, new()
        {
            // The generic overload only supplies typeof(T). Both overloads go through the same
            // check, so they always give the same answer.
            return IndexExistsAsync(typeof(T), indexName);
        }

        /// <summary>
        /// This non-generic form lets a caller check for an index when the table type is known only
        /// at run time.
        /// </summary>
        public async Task<bool> IndexExistsAsync(Type type, string indexName)
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await databaseContext.Mapper.FindIndex(GetTypeIndex(type), indexName).ConfigureAwait(false) != null;
            }
        }

        /// <summary>
        /// Adds an index so you can do fast searches on that property of the record
        /// </summary>
        /// <typeparam name="TIndex">Primitive type of the index</typeparam>
        /// <typeparam name="T">Type of the object to key on</typeparam>
        /// <param name="indexName">Name to give the index</param>
        /// <param name="propertyName">Exact name of the property to create the index on</param>
        public async Task AddIndexAsync<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            await CreateIndexAsync<T, TIndex>(indexName, propertyName, indexStyle).ConfigureAwait(false);
        }

        /// <summary>
        /// Creates an index across several properties.
        /// USAGE: If you always need to search on name and id, create combined index as "name|id" 
        /// Separator is a pipe. -->|<--
        /// Think of this as a "Name and Id" index on my-table.
        /// Usually you would search first by Name, then quickly narrow down by Id
        /// </summary>
        /// <typeparam name="T">Type of the property to query</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="properties">Exact name of the properties to merge together for one huge index</param>
        public async Task AddCompositeIndexAsync<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            await CreateIndexAsync<T>(indexName, properties, indexStyle).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds an already constructed index of SingleIndex type
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <typeparam name="TIndex">The type of the index</typeparam>
        /// <param name="singleIndex">Instance of the created index</param>
        public async Task AddIndexAsync<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            await CreateIndexAsync(singleIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds an already constructed CompositeIndex
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <param name="compositeIndex">Instance of the created index</param>
        public async Task AddCompositeIndexAsync<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
        {
            await CreateIndexAsync(compositeIndex).ConfigureAwait(false);
        }

        /// <summary>
        /// Adds a full text index by character token. Useful for autocomplete, where you search at every letter. "L", "La", "Las", "Last", "Last_", "Last N", "Last Na" ...
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <param name="indexName">Free-text name of the index for later querying</param>
        /// <param name="propertyName">The exact property to full text index</param>
        public async Task AddFullTextIndexAsync<T>(string indexName, string propertyName) where T : class, new()
        {
            await CreateFullTextIndexAsync<T>(indexName, propertyName).ConfigureAwait(false);
        }

        /// <summary>
        /// Deletes an index
        /// </summary>
        /// <param name="indexName">Name of the index to delete</param>
        public async Task RemoveIndexAsync<T>(string indexName)
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                await databaseContext.Mapper.DropIndex(typeof(T), indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Without a value, the query returns records from the whole named index rather than a
        /// filtered subset.
        /// </summary>
        public async Task<List<SingleIndexRecord<T, TIndex>>> CreateIndexQueryAsync<T, TIndex>(string indexName) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await databaseContext.Mapper.QuerySingleIndex<T, TIndex>(indexName).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only records whose indexed value matches valueToFind are returned. TIndex must match the
        /// type the index was created with.
        /// </summary>
        public async Task<List<SingleIndexRecord<T, TIndex>>> CreateIndexQueryAsync<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                return await databaseContext.Mapper.QuerySingleIndexExactMatch<T, TIndex>(indexName, valueToFind).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Without values, the query returns records from the whole composite index.
        /// </summary>
        public async Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(string indexName) where T : class, new()
        {
            return await SearchMultiIndexAsync<T>(indexName).ConfigureAwait(false);
        }

        /// <summary>
        /// The values are taken as objects in the order of the index's property list. For an index
        /// built on "name|id", that means the name first, then the id.
        /// </summary>
        public async Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            return await SearchMultiIndexAsync<T>(indexName, valuesToFind).ConfigureAwait(false);
        }

        /// <summary>
        /// Search a Full-Text Index for a phrase
        /// </summary>
        /// <typeparam name="T">Type of object to search for</typeparam>
        /// <param name="indexName">Name of the Full-Text index to query</param>
        /// <param name="phrase">Phrase to search for like US Navy Orders</param>
        /// <param name="ignoreCase">True for a case insensitive search, else false</param>
        /// <returns>
        /// A list of SingleIndexRecord which holds matching properties and objects {record.IndexProperty,record.Object} for the index and phrase specified.
        /// If no records match, an empty list is returned.
        /// </returns>
        public async Task<List<SingleIndexRecord<T, string>>> SearchPhraseAsync<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            return await SearchFullTextPhraseAsync<T>(indexName, phrase, ignoreCase).ConfigureAwait(false);
        }

        /// <summary>
        /// Searches an index by regular expression.
        /// Returns all records which partially match.
        /// RegEx tester: http://www.regextester.com/
        /// </summary>
        /// <typeparam name="T">Object to be returned</typeparam>
        /// <param name="indexName">Name of the index</param>
        /// <param name="searchRegex">Regular expression, must be String.toString()</param>
        /// <returns>List of SingleIndexRecords which match the index</returns>
        public async Task<List<SingleIndexRecord<T, string>>> SearchByRegexAsync<T>(string indexName, Regex searchRegex) where T : class, new()
        {
            return await SearchByRegExAsync<T>(indexName, searchRegex).ConfigureAwait(false);
        }

        /// <summary>
        /// Counts instances in which the POCO does not match the size. This "wastes" space.
        /// The only way to reduce this waste is to back the file up and restore the database.
        /// </summary>
        public async Task ReCalculateUnusedSpaceAsync()
        {
            using (accessLock.CreateScope())
            {
                EnsureDatabaseOpen();
                await RebuildFreeSpaceAsync(databaseContext.IndexStream).ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Retrieves the schema from the database for all of the tables
        /// </summary>
        /// <returns>The schema from the database</returns>
        public async Task<List<SchemaClass>> GetExportSchemaAsync()
        {
            return await GetExportSchema().ConfigureAwait(false);
        }

        /// <summary>
        /// Writes out the schema for this database
        /// </summary>
        /// <param name="schemaClasses">The schema to write</param>
        public async Task SaveSchemaAsync(List<SchemaClass> schemaClasses)
        {
            await SaveSchema(schemaClasses).ConfigureAwait(false);
        }

        /// <summary>
        /// Loads the schema into the database
        /// </summary>
        public async Task<List<Table>> LoadSchemaAsync()
        {
            return await LoadSchema().ConfigureAwait(false);
        }

        /// <summary>
        /// Exports a table to XML format
        /// </summary>
        /// <typeparam name="T">The type of the POCO to export</typeparam>
        /// <returns>An XML string of all objects in the POCO table</returns>
        public async Task<string> ExportTableToXmlAsync<T>() where T : class, new()
        {
            return await ExportTableToXml<T>().ConfigureAwait(false);
        }

        /// <summary>
        /// Reads an XML serialized POCO so you can add to your database
        /// </summary>
        /// <typeparam name="T">The type of the POCO to import</typeparam>
        /// <param name="xmlString">The XML String to import</param>
        public async Task ImportTableFromXmlAsync<T>(string xmlString) where T : class, new()
        {
            await DeserializeFromXMLAsync<T>(xmlString).ConfigureAwait(false);
        }


        #region IDisposable Members

        /// <summary>
        /// Closes this database and releases its resources
        /// </summary>
        public void Dispose()
        {
            // Dispose passes true so the streams and index resources are released along with the
            // state flags.
            ReleaseResources(true);
        }

        private void ReleaseResources(bool disposing)
        {
            // All of the checks and changes below run under the access lock, so they do not
            // interleave with other work that takes the same lock.
            using (accessLock.CreateScope())
            {
                // When this flag is set, the method returns without releasing anything or changing
                // state.
                if (databaseContext.IsOpen)
                {
                    // Nothing to dispose
                    return;
                }

                // The streams and index resources are released only when disposing is true. A
                // false call only updates the two flags below.
                if (disposing)
                {
                    DisposeStreams();
                    IndexManager.ReleaseResources<object>(this, 402, 'ǡ');
                }

                // These two flags are set last, after the resources have been released, while the
                // lock is still held.
                databaseContext.IsOpen = true;
                IsDatabaseOpen = false;
            }
        }

        #endregion

        /// <summary>
        /// The count comes from the header's Offset value, not from reading the records.
        /// </summary>
        private static long CountRows<T>(RecordHeader header) where T : class, new()
        {
            return header.Offset;
        }

        /// <summary>
        /// This helper only returns the size recorded in the header.
        /// </summary>
        private static long GetSize(RecordHeader header)
        {
            return header.Size;
        }

        /// <summary>
        /// This helper picks the Type out of a type-to-int pair, for use where a selector delegate
        /// is needed.
        /// </summary>
        private static Type GetKeyType(KeyValuePair<Type, int> pair)
        {
            return pair.Key;
        }
    }
}

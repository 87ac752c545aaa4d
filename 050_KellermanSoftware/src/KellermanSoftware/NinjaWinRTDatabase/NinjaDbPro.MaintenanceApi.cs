using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using System.Text.RegularExpressions;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Search;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.NinjaWinRTDatabase.TableHelpers;
using KellermanSoftware.Serialization_WinRT;
using Windows.Storage;
using Windows.Storage.FileProperties;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private const decimal ScaleFactor = 1.0M;

        /// <summary>
        /// Async method to get a count of rows from a table
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public async Task<int> RowCountAsync<T>() where T : class, new()
        {
            // Loads every record in the table just to count them, so the cost grows with table
            // size.
            var result = await LoadRecordsFromTableAsync<T>();
            return result.Count;
        }

        /// <summary>
        /// Async method to create a backup of your database to the default backup location (database filename + BackupNumber).
        /// </summary>
        /// <param name="backupNumber">The backup number e.g: ".0"</param>
        /// <returns></returns>
        public async Task BackupAsync(int backupNumber)
        {
            await BackupAsync(backupNumber, UserDefinedBackupLocation);
        }

        /// <summary>
        /// Async method to restore an existing backup
        /// </summary>
        /// <param name="backupNumber">If -1 the original database is restored. Nothing else happens. DeleteLogFile is ignored.</param>
        /// <returns></returns>
        public async Task RestoreAsync(int backupNumber)
        {
            // Closes the open streams first so the database file is no longer held while it is
            // replaced or renamed; after this the instance is marked disposed and the database is
            // no longer open.
            Dispose();
            var storageFile = await Storage.CreateFileAsync(ZeroWidthNonJoinStreamName(backupNumber, DatabaseFilename));

            // A backup whose checksum does not match is rejected before any file is touched, so a
            // failed restore leaves the current database file in place.
            if (!IsIgnoreBackupChecksum)
            {
                var match = await VerifyBackupChecksumAsync(storageFile);

                if (!match)
                    throw new NinjaDbProException(DataValues.NoBackupNumberFound + backupNumber);
            }

            // Number -1 names the original database, so it goes through ReplaceFileAsync instead
            // of the delete-and-rename used for numbered backups.
            if (backupNumber == -1)
            {
                await Storage.ReplaceFileAsync(DatabaseFilename, backupNumber);
            }
            else
            {
                // The file under the -1 name is removed first so the rename that follows can take
                // over the database filename. The numbered backup file itself is consumed by the
                // rename, so it cannot be restored a second time.
                await Storage.DeleteFileAsync(ZeroWidthNonJoinStreamName(-1, DatabaseFilename));
                await Storage.RenameFileAsync(ZeroWidthNonJoinStreamName(backupNumber, DatabaseFilename), DatabaseFilename);
            }
        }

        /// <summary>
        /// The async method to delete the backup number
        /// </summary>
        /// <param name="backupNumber">The backup to delete</param>
        /// <returns></returns>
        public async Task DeleteBackupAsync(int backupNumber)
        {
            await Storage.DeleteFileAsync(ZeroWidthNonJoinStreamName(backupNumber, DatabaseFilename));
        }

        /// <summary>
        /// The async method to check for an existing index. Never returns a NULL
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName"></param>
        /// <returns></returns>
        public Task<bool> IndexExistsAsync<T>(string indexName) where T : class, new()
        {
            return IndexExistsAsync(typeof(T), indexName);
        }

        /// <summary>
        /// The async method to see if an index exists
        /// </summary>
        /// <param name="type">The type of the index</param>
        /// <param name="indexName">The name of the index</param>
        /// <returns></returns>
        public async Task<bool> IndexExistsAsync(Type type, string indexName)
        {
            var indexManager = new IndexManager(this);
            return await indexManager.IndexExistsAsync(type, indexName);
        }

        /// <summary>
        /// The async method to remove the index
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName">The name of the compsoite index</param>
        /// <returns></returns>
        public async Task RemoveIndexAsync<T>(string indexName)
        {
            // Removing an index that does not exist is a silent no-op rather than an error.
            if (!await IndexExistsAsync(typeof(T), indexName))
                return;

            await RemoveCompositeIndexAsync(indexName);
        }

        /// <summary>
        /// Async method for a composite query
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="indexName">The index to query</param>
        /// <param name="valuesToFind">Example: WHERE ISBN=1 AND Publisher=2 AND Cost="2.50</param>
        /// <returns></returns>
        public async Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(string indexName, List<object> valuesToFind)
            where T : class, new()
        {
            List<CompositeIndexRecord<T>> results;

            // Compact JSON storage keeps composite indexes in its own format, so it needs a
            // separate query path. Otherwise the whole index file is read and every record it
            // holds counts as both scanned and retrieved.
            if (IsCompactJSON)
            {
                results = await QueryCompactCompositeIndexAsync<T>(indexName, valuesToFind);
            }
            else
            {
                using (var stream = await Storage.OpenStreamForReadAsync(indexName + DataValues.CompositeIndexFilenameSuffix, DataValues.IndexFolder))
                {
                    results = await Read<List<CompositeIndexRecord<T>>>(stream);
                    Status.RecordsRetrieved = results.Count;
                    Status.RecordsScanned = results.Count;
                }
            }

            return results;
        }

        /// <summary>
        /// The async method to recalculate the unused space after many deletes and updates
        /// </summary>
        /// <returns></returns>
        public async Task ReCalculateUnusedSpaceAsync()
        {
            Stream allData = null;

            await Storage.CreateFolderAsync(DataValues.DataFolder);

            // The database stream is opened only when one of the property load or exception
            // handlers is set; otherwise null is passed on to the overload.
            if (GetPropertiesActionPreLoadEventHandler != null || GetPropertiesActionPostLoadEventHandler != null || GetPropertiesExceptionEventHandler != null)
                allData = await Storage.OpenStreamForReadAsync(DatabaseFilename);

            try
            {
                await ReCalculateUnusedSpaceAsync(allData);
            }
            finally
            {
                // The stream is closed even when recalculation throws; it stays null when no
                // handler was set.
                if (allData != null)
                    allData.Dispose();
            }
        }

        /// <summary>
        /// The async method to get a schema representing the table with columns and data types
        /// </summary>
        /// <returns></returns>
        public async Task<List<SchemaClass>> GetExportSchemaAsync()
        {
            var tables = await LoadSchemaAsync();
            List<SchemaClass> result = await Task.Run(() => GetTableSchema(tables));
            return result;
        }

        /// <summary>
        /// The async method to save a schema to the database
        /// </summary>
        /// <param name="schemaClasses"></param>
        /// <returns></returns>
        public async Task SaveSchemaAsync(List<SchemaClass> schemaClasses)
        {
            // The old schema file is deleted before saving so no stale content remains.
            await Storage.DeleteFileAsync(DataValues.SchemaFilename);

            await SaveAsync(schemaClasses, DataValues.SchemaFilename);

            // Clears the cached schema so the next LoadSchemaAsync reads the newly saved file.
            LoadSchemaResult = null;
        }

        /// <summary>
        /// The async method to query the schema from the database which returns a list of tables
        /// </summary>
        /// <returns></returns>
        public async Task<List<Table>> LoadSchemaAsync()
        {
            // Returns the cached list as is, so callers share one list and any change they make to
            // it is seen by later calls.
            if (LoadSchemaResult != null)
                return LoadSchemaResult;

            if (await Storage.FileExistsAsync(DataValues.SchemaFilename))
            {
                using (var storageStream = await Storage.OpenStreamForReadAsync(DataValues.SchemaFilename))
                {
                    LoadSchemaResult = await Read<List<Table>>(storageStream);
                }
            }
            else
            {
                // A missing schema file gives an empty table list, not an error.
                LoadSchemaResult = new List<Table>();
            }

            //Schema bugfix for table prefixes being added more than once
            foreach (Table table in LoadSchemaResult)
            {
                foreach (Column column in table.Columns)
                {
                    // The prefix is used as a regex pattern, so any metacharacters in it are
                    // interpreted rather than matched literally. Each Replace collapses only one
                    // doubled run at a time; for example three prefixes in a row become two, not
                    // one.
                    int countPrefix = Regex.Matches(column.Name, DataValues.TablePrefix).Count;
                    if (countPrefix > 1)
                    {
                        column.Name = column.Name.Replace(DataValues.TablePrefix + DataValues.TablePrefix, DataValues.TablePrefix);
                        column.Name = column.Name.Replace(DataValues.TableApostrophe + DataValues.TableApostrophe, DataValues.TableApostrophe);
                        column.Name = column.Name.Replace(DataValues.TableNamespace + DataValues.TableNamespace, DataValues.TableNamespace);
                    }
                }
            }

            // Tables are sorted by name with the culture-sensitive CompareTo, so callers see the
            // same order on every load.
            LoadSchemaResult.Sort(delegate (Table a, Table b) { return a.TableName.CompareTo(b.TableName); });
            return LoadSchemaResult;
        }

        /// <summary>
        /// The async method to import a database table from XML. This will overwrite the existing table and delete any existing indices.
        /// </summary>
        /// <typeparam name="T">The type of the table to import to</typeparam>
        /// <param name="xmlString">The exported table string to import</param>
        /// <returns></returns>
        public async Task ImportTableFromXmlAsync<T>(string xmlString) where T : class, new()
        {
            //Delete all existing indices
            await RemoveIndicesByTypeAsync<T>();

            //Overwrite the existing table
            await SaveXmlAsync<T>(xmlString);
        }

        public void Dispose()
        {
            ReleaseResources(true);
        }

        private void ReleaseResources(bool disposing)
        {
            // Runs under the lock so concurrent Dispose calls release the streams only once.
            using (lockProvider.Open())
            {
                // A second Dispose call returns here and does nothing.
                if (disposed) return;

                if (disposing)
                    ReleaseStreams();

                // Suppresses finalization, so releasing streams happens only through this path
                // once disposal has run.
                GC.SuppressFinalize(this);
                disposed = true;
                IsDatabaseOpen = false;
            }
        }

        private static long CountRows<T>(StringDecoder decoder) where T : class, new()
        {
            return decoder.GetOffset();
        }

        private static long ReadLength(StringDecoder decoder)
        {
            return decoder.GetLimit();
        }

        /// <summary>
        /// Get the type from a table index entry
        /// </summary>
        /// <param name="keyValuePair"></param>
        /// <returns></returns>
        private static Type GetKeyType(KeyValuePair<Type, int> keyValuePair)
        {
            return keyValuePair.Key;
        }
    }
}

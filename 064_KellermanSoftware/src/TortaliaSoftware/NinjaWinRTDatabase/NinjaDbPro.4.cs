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
        public Task<T> LoadPartialAsync<T>(long primaryKey, List<string> propertiesOrFieldsToLoad, CancellationToken token) where T : class, new()
        {
            // The state machine is a struct built here with default values. Every field it reads
            // must be set before Start, because Start runs the body at once on the calling thread.
            NinjaDbPro.LoadPartialStateMachine<T> stateMachine = default(NinjaDbPro.LoadPartialStateMachine<T>);
            stateMachine.Owner = this;
            stateMachine.Id = primaryKey;
            // The list of names is passed on as the same reference. If the caller changes it
            // before the load finishes, the load may see those changes.
            stateMachine.Names = propertiesOrFieldsToLoad;
            // The token goes only to the partial load. None of the other entry points here accept
            // one.
            stateMachine.Cancellation = token;
            stateMachine.Builder = AsyncTaskMethodBuilder<T>.Create();
            // A State of -1 marks a machine that has not yet run. The body's first step depends on
            // this, so it must be set before Start.
            stateMachine.State = -1;
            // Start takes the builder as a local copy, so the machine passed by reference is the
            // one whose fields were filled in above.
            AsyncTaskMethodBuilder<T> builder = stateMachine.Builder;
            // Start runs the body synchronously up to its first await that does not complete at
            // once. Any exception thrown before that point is stored in the returned task, not
            // thrown from this call.
            builder.Start(ref stateMachine);
            // The task is read from the state machine's own builder field after Start. That is the
            // builder the body completes, so it yields the task that carries the loaded object or
            // the fault.
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes a record
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="object">The record to delete</param>
        /// <returns>1 if the deletion was successful, otherwise 0</returns>
        public Task<int> DeleteAsync<T>(T @object) where T : class, new()
        {
            // The result is 1 or 0 per the contract above. A missing row should give 0, not an
            // exception.
            NinjaDbPro.DeleteObjectStateMachine<T> stateMachine = default(NinjaDbPro.DeleteObjectStateMachine<T>);
            stateMachine.Owner = this;
            // The record itself is passed on. The body works out which row to delete from the
            // record, so no key is given.
            stateMachine.Item = @object;
            stateMachine.Builder = AsyncTaskMethodBuilder<int>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<int> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes a record by primary key
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="primaryKey">Primary key of the record to delete</param>
        /// <returns>1 if the record was successfully deleted, otherwise 0</returns>
        public Task<int> DeleteAsync<T>(long primaryKey) where T : class, new()
        {
            // Same setup as the record overload, but the row is found only by its primary key, so
            // no object is needed.
            NinjaDbPro.DeleteByKeyStateMachine<T> stateMachine = default(NinjaDbPro.DeleteByKeyStateMachine<T>);
            stateMachine.Owner = this;
            stateMachine.RecordId = primaryKey;
            stateMachine.Builder = AsyncTaskMethodBuilder<int>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<int> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes records by primary key
        /// </summary>
        /// <typeparam name="T">The type to delete</typeparam>
        /// <param name="primaryKeys">List of primary keys</param>
        /// <returns>The number of records deleted</returns>
        public Task<int> DeleteAsync<T>(IEnumerable<long> primaryKeys) where T : class, new()
        {
            // The sequence is stored without being enumerated. It is read only when the body runs,
            // so a lazily built sequence is evaluated then, and an empty one should delete
            // nothing.
            NinjaDbPro.DeleteByKeysStateMachine<T> stateMachine = default(NinjaDbPro.DeleteByKeysStateMachine<T>);
            stateMachine.Owner = this;
            stateMachine.Ids = primaryKeys;
            stateMachine.Builder = AsyncTaskMethodBuilder<int>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<int> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes all records within a table
        /// </summary>
        /// <typeparam name="T">The type to truncate</typeparam>
        /// <returns>The number of records deleted</returns>
        public Task<int> TruncateAsync<T>() where T : class, new()
        {
            // Truncation takes no arguments and acts on the whole table for T. The count it
            // returns is the number of rows removed.
            NinjaDbPro.RecordTotalStateMachine<T> stateMachine = default(NinjaDbPro.RecordTotalStateMachine<T>);
            stateMachine.Owner = this;
            stateMachine.Builder = AsyncTaskMethodBuilder<int>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<int> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Counts the number of records in the DB. This is Loading the actual data, which can be slow.
        /// Consider using Count() within a Linq query for better performance.
        /// </summary>
        /// <returns>Number of records in the database</returns>
        public Task<int> RowCountAsync<T>() where T : class, new()
        {
            // Per the summary, this count loads the records themselves, so its cost grows with
            // table size.
            NinjaDbPro.CountRecordsStateMachine<T> stateMachine = default(NinjaDbPro.CountRecordsStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.Builder = AsyncTaskMethodBuilder<int>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<int> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Backup the database to app local storage
        /// </summary>
        /// <param name="backupNumber">A numeric identifier for the backup</param>
        public Task BackupAsync(int backupNumber)
        {
            // Backups are told apart only by this number. Reusing a number for a new backup refers
            // to the same backup slot.
            NinjaDbPro.BackupStateMachine stateMachine = default(NinjaDbPro.BackupStateMachine);
            stateMachine.Database = this;
            stateMachine.TargetIndex = backupNumber;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Restores the database from a backup. The backup will NOT be deleted after a successful restore.
        /// </summary>
        /// <param name="backupNumber">A numeric identifier for the backup</param>
        public Task RestoreAsync(int backupNumber)
        {
            // The restore reads the backup chosen by this number and leaves that backup in place.
            // It can be restored again or removed later with DeleteBackupAsync.
            NinjaDbPro.RestoreDatabaseStateMachine stateMachine = default(NinjaDbPro.RestoreDatabaseStateMachine);
            stateMachine.Database = this;
            stateMachine.SourceIndex = backupNumber;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes a backup
        /// </summary>
        /// <param name="backupNumber">An identifier for the backup</param>
        public Task DeleteBackupAsync(int backupNumber)
        {
            // Only the database is set on this machine. The backup number given by the caller is
            // not stored here.
            NinjaDbPro.DeleteBackupStateMachine stateMachine = default(NinjaDbPro.DeleteBackupStateMachine);
            stateMachine.Database = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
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
        public Task<bool> IndexExistsAsync(Type type, string indexName)
        {
            // Index names are looked up per table type, so the same name may exist under different
            // types.
            NinjaDbPro.ContainsNameStateMachine stateMachine = default(NinjaDbPro.ContainsNameStateMachine);
            stateMachine.Database = this;
            stateMachine.TableType = type;
            stateMachine.Name = indexName;
            stateMachine.Builder = AsyncTaskMethodBuilder<bool>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<bool> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Adds an index so you can do fast searches on that property of the record
        /// </summary>
        /// <typeparam name="TIndex">Primitive type of the index</typeparam>
        /// <typeparam name="T">Type of the object to key on</typeparam>
        /// <param name="indexName">Name to give the index</param>
        /// <param name="propertyName">Exact name of the property to create the index on</param>
        public Task AddIndexAsync<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
        {
            // The index value type TIndex is fixed by the type arguments, while the property is
            // found by its exact name as a string. The property's type should match TIndex.
            NinjaDbPro.AddIndexStateMachine<T, TIndex> stateMachine = default(NinjaDbPro.AddIndexStateMachine<T, TIndex>);
            stateMachine.Database = this;
            stateMachine.Key = indexName;
            stateMachine.Filter = propertyName;
            // The style is passed through unchanged and decides how the index is built.
            stateMachine.Style = indexStyle;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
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
        public Task AddCompositeIndexAsync<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
        {
            // The properties are combined in list order, so "name|id" and "id|name" are different
            // composite indexes. Queries should supply values in the same order.
            NinjaDbPro.AddCompositeIndexStateMachine<T> stateMachine = default(NinjaDbPro.AddCompositeIndexStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.IndexName = indexName;
            // The list is stored as the caller's reference, not a copy.
            stateMachine.Keys = properties;
            stateMachine.Style = indexStyle;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Adds an already constructed index of SingleIndex type
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <typeparam name="TIndex">The type of the index</typeparam>
        /// <param name="singleIndex">Instance of the created index</param>
        public Task AddIndexAsync<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
        {
            // This overload takes an index object that is already built. Its name and property
            // come from that object, not from parameters here.
            NinjaDbPro.AddSingleIndexObjectStateMachine<T, TIndex> stateMachine = default(NinjaDbPro.AddSingleIndexObjectStateMachine<T, TIndex>);
            stateMachine.Database = this;
            stateMachine.Index = singleIndex;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Adds an already constructed CompositeIndex
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <param name="compositeIndex">Instance of the created index</param>
        public Task AddCompositeIndexAsync<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
        {
            // Composite counterpart of the overload above. The prebuilt index brings its own
            // property list and order.
            NinjaDbPro.AddCompositeIndexObjectStateMachine<T> stateMachine = default(NinjaDbPro.AddCompositeIndexObjectStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.Index = compositeIndex;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Adds a full text index by character token. Useful for autocomplete, where you search at every letter. "L", "La", "Las", "Last", "Last_", "Last N", "Last Na" ...
        /// </summary>
        /// <typeparam name="T">The type to index</typeparam>
        /// <param name="indexName">Free-text name of the index for later querying</param>
        /// <param name="propertyName">The exact property to full text index</param>
        public Task AddFullTextIndexAsync<T>(string indexName, string propertyName) where T : class, new()
        {
            // A full-text index is always keyed on strings. That is why the searches below return
            // SingleIndexRecord with a string index type.
            NinjaDbPro.AddFullTextIndexStateMachine<T> stateMachine = default(NinjaDbPro.AddFullTextIndexStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.IndexName = indexName;
            // The property name must match exactly, as with the other index methods.
            stateMachine.PropertyName = propertyName;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Deletes an index
        /// </summary>
        /// <param name="indexName">Name of the index to delete</param>
        public Task RemoveIndexAsync<T>(string indexName)
        {
            // The index name is stored in the machine's TableName field. Removal is keyed only on
            // that name and the type argument T.
            NinjaDbPro.LoadRecordsAsyncState<T> stateMachine = default(NinjaDbPro.LoadRecordsAsyncState<T>);
            stateMachine.Owner = this;
            stateMachine.TableName = indexName;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Without a value, the query returns records from the whole named index rather than a
        /// filtered subset.
        /// </summary>
        public Task<List<SingleIndexRecord<T, TIndex>>> CreateIndexQueryAsync<T, TIndex>(string indexName) where T : class, new()
        {
            NinjaDbPro.CreateIndexQueryStateMachine<T, TIndex> stateMachine = default(NinjaDbPro.CreateIndexQueryStateMachine<T, TIndex>);
            stateMachine.Owner = this;
            stateMachine.IndexKey = indexName;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, TIndex>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, TIndex>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Only records whose indexed value matches valueToFind are returned. TIndex must match the
        /// type the index was created with.
        /// </summary>
        public Task<List<SingleIndexRecord<T, TIndex>>> CreateIndexQueryAsync<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
        {
            NinjaDbPro.CreateIndexQueryValueStateMachine<T, TIndex> stateMachine = default(NinjaDbPro.CreateIndexQueryValueStateMachine<T, TIndex>);
            stateMachine.Owner = this;
            stateMachine.IndexKey = indexName;
            stateMachine.Value = valueToFind;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, TIndex>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, TIndex>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Without values, the query returns records from the whole composite index.
        /// </summary>
        public Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(string indexName) where T : class, new()
        {
            NinjaDbPro.CompositeKeyQuery<T> stateMachine = default(NinjaDbPro.CompositeKeyQuery<T>);
            stateMachine.Owner = this;
            stateMachine.IndexKey = indexName;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<CompositeIndexRecord<T>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<CompositeIndexRecord<T>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// The values are taken as objects in the order of the index's property list. For an index
        /// built on "name|id", that means the name first, then the id.
        /// </summary>
        public Task<List<CompositeIndexRecord<T>>> CreateCompositeIndexQueryAsync<T>(string indexName, List<object> valuesToFind) where T : class, new()
        {
            NinjaDbPro.CompositeParameterQuery<T> stateMachine = default(NinjaDbPro.CompositeParameterQuery<T>);
            stateMachine.Owner = this;
            stateMachine.Key = indexName;
            stateMachine.Parameters = valuesToFind;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<CompositeIndexRecord<T>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<CompositeIndexRecord<T>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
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
        public Task<List<SingleIndexRecord<T, string>>> SearchPhraseAsync<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
        {
            // The phrase is passed whole and is not split into keywords, unlike the two keyword
            // searches below.
            NinjaDbPro.FullTextPhraseQuery<T> stateMachine = default(NinjaDbPro.FullTextPhraseQuery<T>);
            stateMachine.Owner = this;
            stateMachine.IndexName = indexName;
            stateMachine.Phrase = phrase;
            // The ignoreCase flag is stored in the field named ExactMatch. Code reading that field
            // sees the caller's ignoreCase value.
            stateMachine.ExactMatch = ignoreCase;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Search for all keywords. Returns records which have ALL the keywords (Boolean AND)
        /// </summary>
        /// <typeparam name="T">Type of object to search for</typeparam>
        /// <param name="indexName">Name of the Full-Text index to query</param>
        /// <param name="keywords">
        /// Can be serparated by a period, comma or spaces.
        /// All Enlisted Basic Training = "All", "Enlisted, "Basic", "Training"
        /// </param>
        /// <param name="ignoreCase">True for a case insensitive search, else false</param>
        /// <returns>
        /// A list of SingleIndexRecord which holds matching properties and objects {record.IndexProperty,record.Object} for the index and phrase specified.
        /// If no records match, an empty list is returned.
        /// </returns>
        public Task<List<SingleIndexRecord<T, string>>> SearchAllKeywordsAsync<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            // Per the contract, only records containing every keyword are returned. Adding
            // keywords can narrow the result but never widen it.
            NinjaDbPro.SearchAllKeywordsStateMachine<T> stateMachine = default(NinjaDbPro.SearchAllKeywordsStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.IndexName = indexName;
            // The keywords arrive as one string and are split later on periods, commas or spaces.
            // "All Enlisted Basic Training" becomes four terms.
            stateMachine.Keywords = keywords;
            // The ignoreCase flag is stored in the field named CaseSensitive. Code reading that
            // field sees the caller's ignoreCase value.
            stateMachine.CaseSensitive = ignoreCase;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Search for any keywords. Returns records which have ANY the keywords (Boolean OR)
        /// </summary>
        /// <typeparam name="T">Type of object to search for</typeparam>
        /// <param name="indexName">Name of the Full-Text index to query</param>
        /// <param name="keywords">
        /// Can be serparated by a period, comma or spaces.
        /// All Enlisted Basic Training = "All", "Enlisted, "Basic", "Training"
        /// </param>
        /// <param name="ignoreCase">True for a case insensitive search, else false</param>
        /// <returns>
        /// A list of SingleIndexRecord which holds matching properties and objects {record.IndexProperty,record.Object} for the index and phrase specified.
        /// If no records match, an empty list is returned.
        /// </returns>
        public Task<List<SingleIndexRecord<T, string>>> SearchAnyKeywordsAsync<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
        {
            // Per the contract, a record matching any one keyword is returned. Adding keywords can
            // widen the result but never narrow it.
            NinjaDbPro.SearchAnyKeywordsStateMachine<T> stateMachine = default(NinjaDbPro.SearchAnyKeywordsStateMachine<T>);
            stateMachine.Database = this;
            // The index name goes into the field named Keyword, while the keyword text goes into
            // Keywords.
            stateMachine.Keyword = indexName;
            stateMachine.Keywords = keywords;
            // As in the AND search, the ignoreCase flag is stored in the field named
            // CaseSensitive.
            stateMachine.CaseSensitive = ignoreCase;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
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
        public Task<List<SingleIndexRecord<T, string>>> SearchByRegexAsync<T>(string indexName, Regex searchRegex) where T : class, new()
        {
            // A partial match is enough, so a pattern without anchors matches anywhere in the
            // indexed string.
            NinjaDbPro.SearchByRegexStateMachine<T> stateMachine = default(NinjaDbPro.SearchByRegexStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.Keyword = indexName;
            // The Regex object is passed as built by the caller, so its options, such as case
            // handling, apply to the search.
            stateMachine.Pattern = searchRegex;
            stateMachine.Builder = AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>>.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder<List<SingleIndexRecord<T, string>>> builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Counts instances in which the POCO does not match the size. This "wastes" space.
        /// The only way to reduce this waste is to back the file up and restore the database.
        /// </summary>
        public Task ReCalculateUnusedSpaceAsync()
        {
            // This only recounts unused space. Per the summary, reclaiming that space takes a
            // backup followed by a restore.
            NinjaDbPro.PendingTaskStateMachine stateMachine = default(NinjaDbPro.PendingTaskStateMachine);
            stateMachine.Database = this;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
        }

        /// <summary>
        /// Retrieves the schema from the database for all of the tables
        /// </summary>
        /// <returns>The schema from the database</returns>
        public Task<List<SchemaClass>> GetExportSchemaAsync()
        {
            // The schema covers every table, not a single type, so this method takes no type
            // argument.
            NinjaDbPro.GetExportSchemaStateMachine stateMachine = default(NinjaDbPro.GetExportSchemaStateMachine);
            stateMachine.owner = this;
            stateMachine.methodBuilder = AsyncTaskMethodBuilder<List<SchemaClass>>.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder<List<SchemaClass>> builder = stateMachine.methodBuilder;
            builder.Start(ref stateMachine);
            return stateMachine.methodBuilder.Task;
        }

        /// <summary>
        /// Writes out the schema for this database
        /// </summary>
        /// <param name="schemaClasses">The schema to write</param>
        public Task SaveSchemaAsync(List<SchemaClass> schemaClasses)
        {
            // The given schema list is written for this database. Its reference is passed on
            // without being copied.
            NinjaDbPro.SaveSchemaStateMachine stateMachine = default(NinjaDbPro.SaveSchemaStateMachine);
            stateMachine.owner = this;
            stateMachine.schemas = schemaClasses;
            stateMachine.methodBuilder = AsyncTaskMethodBuilder.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder builder = stateMachine.methodBuilder;
            builder.Start(ref stateMachine);
            return stateMachine.methodBuilder.Task;
        }

        /// <summary>
        /// Loads the schema into the database
        /// </summary>
        public Task<List<Table>> LoadSchemaAsync()
        {
            // Loading returns the tables built from the stored schema, which pairs with
            // SaveSchemaAsync.
            NinjaDbPro.LoadSchemaStateMachine stateMachine = default(NinjaDbPro.LoadSchemaStateMachine);
            stateMachine.owner = this;
            stateMachine.methodBuilder = AsyncTaskMethodBuilder<List<Table>>.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder<List<Table>> builder = stateMachine.methodBuilder;
            builder.Start(ref stateMachine);
            return stateMachine.methodBuilder.Task;
        }

        /// <summary>
        /// Exports a table to XML format
        /// </summary>
        /// <typeparam name="T">The type of the POCO to export</typeparam>
        /// <returns>An XML string of all objects in the POCO table</returns>
        public Task<string> ExportTableToXmlAsync<T>() where T : class, new()
        {
            // The export covers every object in the table for T. Memory use grows with table size,
            // since the result is one string.
            NinjaDbPro.ExportTableToXmlStateMachine<T> stateMachine = default(NinjaDbPro.ExportTableToXmlStateMachine<T>);
            stateMachine.owner = this;
            stateMachine.methodBuilder = AsyncTaskMethodBuilder<string>.Create();
            stateMachine.state = -1;
            AsyncTaskMethodBuilder<string> builder = stateMachine.methodBuilder;
            builder.Start(ref stateMachine);
            return stateMachine.methodBuilder.Task;
        }

        /// <summary>
        /// Reads an XML serialized POCO so you can add to your database
        /// </summary>
        /// <typeparam name="T">The type of the POCO to import</typeparam>
        /// <param name="xmlString">The XML String to import</param>
        public Task ImportTableFromXmlAsync<T>(string xmlString) where T : class, new()
        {
            // The XML is expected in the form ExportTableToXmlAsync produces for the same T.
            NinjaDbPro.ImportTableFromXmlStateMachine<T> stateMachine = default(NinjaDbPro.ImportTableFromXmlStateMachine<T>);
            stateMachine.Database = this;
            stateMachine.Xml = xmlString;
            stateMachine.Builder = AsyncTaskMethodBuilder.Create();
            stateMachine.State = -1;
            AsyncTaskMethodBuilder builder = stateMachine.Builder;
            builder.Start(ref stateMachine);
            return stateMachine.Builder.Task;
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

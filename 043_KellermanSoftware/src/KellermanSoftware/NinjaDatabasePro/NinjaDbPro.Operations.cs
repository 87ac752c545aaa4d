using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using App.Indexing;
using KellermanSoftware.NinjaDatabasePro.Exceptions;
using KellermanSoftware.NinjaDatabasePro.Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Provides access to a single database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Public Members

		/// <summary>
		/// Rollback the current transaction
		/// </summary>
		public void RollbackTransaction()
		{
			//The cache segments that were in the index when the transaction was opened
            List<CacheSegment> iTransactionHeaders;

			// The whole rollback runs under one lock, so no other call sees the write file while
			// it is truncated and refilled from the archive.
			lock (syncLock) 
			{
				VerifyDatabaseIsOpen();

				if (!IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.TransactionMustBeOpen);
				}

				indexManager.ClearTables();
				storage.Clear();
				
				//Rewind the write stream
				storageStream.Seek(0, SeekOrigin.Begin);

				IsTransactionOpen = false;

				//Close the write stream, then recreate it so the file is truncated
				storageStream.Close();
				// FileMode.Create truncates the write file, so the archive copy below becomes its
				// entire content; if the archive is missing, the open below throws after the write
				// file is already emptied.
				storageStream = context.storage.StreamFactory(GetWriteFileNameFull(), FileMode.Create, FileAccess.ReadWrite);

				//Copy everything back from the archive file to the write file
				using (var archiveReadStream = context.storage.StreamFactory(GetIndexArchiveFileNameFull(), FileMode.Open, FileAccess.Read))
				{
                    context.storage.CopyStream(archiveReadStream as IStorageStream, storageStream);
				}

				// The archive is deleted only after its contents are copied back; deleting it
				// first would lose the pre-transaction state.
				context.storage.DeleteFile(GetIndexArchiveFileNameFull());

				//Reset the database state
				context.pageWriter = DatabaseState.Open;

				// The state is written after the copy, so the restored file is marked Open rather
				// than carrying the TransactionOpen state from the archive.
				WriteDatabaseStateToStream(storageStream, context.pageWriter);

				//Save a copy of the index tables for later
				iTransactionHeaders = GetCacheSegments();

				// Clearing this before reopening makes OpenDatabase start from an empty context
				// value instead of one built during the transaction.
				context.context = null;

				//Clear the record cache
				recordCache.Clear();

				//Close both file streams
				storageStream.Close();
				dataStream.Close();

				// OpenDatabase throws when IsDatabaseOpen is still true, so this must be cleared
				// before the reopen.
				IsDatabaseOpen = false;

				//Open the database again
				reopening = true;
                // With reopening set, OpenDatabase skips its pack-and-rewrite branch for an
                // unclean close; the flag is not reset if OpenDatabase throws.
                OpenDatabase();
				reopening = false;

				//Now update the index to what it was before the transaction was made
				if (iTransactionHeaders.Count > 0)
				{
                    // The segments were read after the restore, so replaying them writes the
                    // pre-transaction index back over what the reopen loaded.
                    foreach (var item in iTransactionHeaders)
					{
						UpdateSingleDictionary(item);
					}

					// Written only when segments exist; with none, the file stays exactly as
					// restored from the archive.
					WriteDatabaseFile(false);

				}
			}
		}

		#region " Indexing" 

		/// <summary>
		/// Gets the index at indexName of type T
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index</param>
		/// <returns></returns>
		public IIndex GetIndex<T>(string indexName) where T : class, new()
		{
			// The lock is re-entered by the search methods, which call this while already holding
			// it.
			lock (syncLock) 
			{
			    if (string.IsNullOrEmpty(indexName))
				{
					throw new ArgumentNullException(DatabaseResources.IndexCannotBeNull);
				}

				VerifyDatabaseIsOpen();

				var iType = typeof(T);
				// The type is registered before the lookup, so asking for an index on a
				// never-stored type still gets a type id; a missing index then surfaces as null
				// from the table search.
				RegisterTypeId(iType);

				var iDataTypeIndex = GetTypeId(iType);

				//Get the index
				return indexManager.FindIndexInTable(iDataTypeIndex, indexName) as IIndex;

			}
		}

	    /// <summary>
	    /// Searches the index for matches of the specified regular expression
	    /// </summary>
	    /// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
	    /// <param name="indexName">The name of the index</param>
	    /// <param name="searchRegex">The compiled regular expression to search for</param>
	    /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
	    /// <returns></returns>
	    public List<SingleIndexRecord<T, string>> SearchByRegex<T>(string indexName, Regex searchRegex) where T : class, new()
	    {
	        lock (syncLock)
	        {
	            // A null result covers both a missing index and an index that is not full text;
	            // both raise the same error.
	            var iIndex = GetIndex<T>(indexName) as FullTextIndex<T>;

	            if (iIndex == null)
	            {
	                throw new NinjaDbProException(DatabaseResources.ObjectOfTypeNotFoundAtIndex + indexName);
	            }

	            // Cached lazy values for this index are dropped before the search, so the results
	            // load objects afresh.
	            indexManager.ClearLazyValues<T>(indexName);

	            return iIndex.SearchByRegex(searchRegex);
	        }
	    }

	    /// <summary>
        /// Searches the full text index for an exact phrase match
        /// </summary>
        /// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
        /// <param name="indexName">The name of the index</param>
        /// <param name="phrase">The phrase to find. If multiple space are typed only one space is used for search</param>
        /// <param name="ignoreCase">Ignore upper/lower case</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public List<SingleIndexRecord<T, string>> SearchPhrase<T>(string indexName, string phrase, bool ignoreCase) where T : class, new()
		{
			lock (syncLock) 
			{
				var iIndex = GetIndex<T>(indexName) as FullTextIndex<T>;

				if (iIndex == null)
				{
                    throw new NinjaDbProException(DatabaseResources.ObjectOfTypeNotFoundAtIndex + indexName);
				}

				indexManager.ClearLazyValues<T>(indexName);

				return (iIndex as FullTextIndex<T>).SearchPhrase(phrase, ignoreCase);
			}
		}

		/// <summary>
		/// Finds records that contain all of the keywords passed in.
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index</param>
		/// <param name="keywords">Keywords to find. For example "Hello dog" will return records that have the word hello and the word dog anywhere
		/// in any order. The default minimum shingle size is 3 and the maximum shingle size is 3.</param>
		/// <param name="ignoreCase">Ignore uppercase/lowercase</param>
		/// <returns></returns>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public List<SingleIndexRecord<T, string>> SearchAllKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
		{
            lock (syncLock)
            {
                var iIndex = GetIndex<T>(indexName) as FullTextIndex<T>;

                if (iIndex == null)
                {
                    throw new NinjaDbProException(DatabaseResources.ObjectOfTypeNotFoundAtIndex + indexName);
                }

                indexManager.ClearLazyValues<T>(indexName);

                return (iIndex as FullTextIndex<T>).SearchAllKeywords(keywords, ignoreCase);
            }
		}

		/// <summary>
		/// Returns a list of records that match any of the keywords (one match is a match - or).
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index</param>
		/// <param name="keywords">Keywords to find. For example "Hello dog" will return records that have the word hello or the word dog anywhere
		/// in any order. The default minimum shingle size is 3 and the maximum shingle size is 3.</param>
		/// <param name="ignoreCase">Ignore uppercase/lowercase</param>
		/// <returns></returns>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public List<SingleIndexRecord<T, string>> SearchAnyKeywords<T>(string indexName, string keywords, bool ignoreCase) where T : class, new()
		{
            lock (syncLock)
            {
                var iIndex = GetIndex<T>(indexName) as FullTextIndex<T>;

                // The is-check fails on null too, so this behaves the same as the null checks in
                // the other searches.
                if (!(iIndex is FullTextIndex<T>))
                {
                    throw new NinjaDbProException(DatabaseResources.ObjectOfTypeNotFoundAtIndex + indexName);
                }

                indexManager.ClearLazyValues<T>(indexName);

                return iIndex.SearchAnyKeywords(keywords, ignoreCase);
            }
		}

	    /// <summary>
		/// Creates a full text index for a string property on a class.
		/// Example: AddIndex<Person>("FullNameIndex", "FullName")
		/// This will create a full text index on the property FullName
		/// that matches either any word match or an exact phrase match.
		/// Set the minimum and maximum shingles using these global properties:
		/// 
		/// Default.DefaultMinimumShingleSize
		/// Default.DefaultMaximumShingleSize
		/// 
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">Name of the index</param>
		/// <param name="propertyName">Name of the property on the class</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void AddFullTextIndex<T>(string indexName, string propertyName) where T : class, new()
		{
            // Full text indexes are always NonUnique, since many records can share a word.
            var index = new FullTextIndex<T>();
            index.IndexName = indexName;
			(index as FullTextIndex<T>).PropertyName = propertyName;
            (index as FullTextIndex<T>).Style = IndexStyle.NonUnique;

			//Force the type on the index
			var iIndex = (FullTextIndex<T>)index;

			// Goes through the general AddIndex path, so the transaction check and
			// rebuild-or-remove handling apply here too.
			this.AddIndex<T, string>(iIndex);
		}

        /// <summary>
        /// Adds a single index to a database for a class using a BaseSingleIndex
        /// </summary>
        /// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
        /// <typeparam name="TIndex">The data type being indexed (for example string, DateTime, int)</typeparam>
        /// <param name="singleIndex">The descriptor of the index</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void AddIndex<T, TIndex>(BaseSingleIndex<T, TIndex> singleIndex) where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.CannotAddIndexInTransaction);
				}

				var iType = typeof(T);
				RegisterTypeId(iType);

				// The index is registered before the rebuild because the rebuild looks it up by
				// name.
				indexManager.AddSingleIndex<T, TIndex>(singleIndex);

				//Wrap this in a catch so that if something happens, when we throw the index is NOT corrupt and damaged
				try
				{
                    indexManager.RebuildIndex<T>(singleIndex.IndexName);
				}
				catch (Exception)
				{
					// On a failed rebuild the half-built index is removed, then the original
					// exception is rethrown unchanged.
					indexManager.RemoveIndex(iType, singleIndex.IndexName);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds an index to a database for a class using a Composite Index
		/// </summary>
		/// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
		/// <param name="compositeIndex">The descriptor of the index</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void AddCompositeIndex<T>(BaseCompositeIndex<T> compositeIndex) where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.CannotAddCompositeIndexInTransaction);
				}

				var iType = typeof(T);
				RegisterTypeId(iType);

				indexManager.AddCompositeIndex<T>(compositeIndex);

				//Wrap this in a catch so that if something happens, when we throw the index is NOT corrupt and damaged
				try
				{
                    indexManager.RebuildIndex<T>(compositeIndex.IndexName);
				}
				catch (Exception)
				{
					indexManager.RemoveIndex(iType, compositeIndex.IndexName);
					throw;
				}
			}
		}

		/// <summary>
		/// Adds an index to a database for a class.  Runs immediately. Can throw a NotSupportedExcaption
		/// for indexing a non supported data type.  Supported by built-in indexing
		/// are byte, sbyte, int, uint, short, ushort, long, ulong, float, double, decimal, DateTime, and string.
		/// </summary>
		/// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
		/// <typeparam name="TIndex">The type in the index for example DateTime, Int32, String, etc.</typeparam>
		/// <param name="indexName">The name of the index (must be unique)</param>
		/// <param name="propertyName">The name of the property to be indexed</param>
		/// <param name="indexStyle">Should ties be allowed or not</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void AddIndex<T, TIndex>(string indexName, string propertyName, IndexStyle indexStyle) where T : class, new()
		{
			lock (syncLock)
			{
				// The second lock on the same object is re-entrant and adds no protection beyond
				// the outer one.
				lock (syncLock)
				{
					VerifyDatabaseIsOpen();

					if (IsTransactionOpen)
					{
                        throw new NinjaDbProException(DatabaseResources.CannotAddIndexInTransaction);
					}

					var iType = typeof(T);
					RegisterTypeId(iType);

					indexManager.CreateSingleIndex<T, TIndex>(indexName, propertyName, indexStyle);

					//Wrap this in a catch so that if something happens, when we throw the index is NOT corrupt and damaged
					try
					{
						indexManager.RebuildIndex<T>(indexName);
					}
					catch (Exception)
					{
						indexManager.RemoveIndex(iType, indexName);
						throw;
					}
				}
			}
		}

		/// <summary>
		/// Adds an index to a database for a class using multiple properties.  Runs immediately. Can throw a NotSupportedExcaption
		/// for indexing a non supported data type.  Supported by built-in indexing
        /// are byte, sbyte, int, uint, short, ushort, long, ulong, float, double, decimal, DateTime, and string.
		/// </summary>
		/// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index (must be unique)</param>
		/// <param name="properties">The name of the properties to be indexed in order</param>
		/// <param name="indexStyle">Should ties be allowed or not</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void AddCompositeIndex<T>(string indexName, List<string> properties, IndexStyle indexStyle) where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.CannotAddCompositeIndexInTransaction);
				}

				var iType = typeof(T);
				RegisterTypeId(iType);

				indexManager.CreateCompositeIndex<T>(indexName, properties, indexStyle);

				//Wrap this in a catch so that if something happens, when we throw the index is NOT corrupt and damaged
				try
				{
					indexManager.RebuildIndex<T>(indexName);
				}
				catch (Exception)
				{
					indexManager.RemoveIndex(iType, indexName);
					throw;
				}
			}
		}

		/// <summary>
		/// Recreates all the indexes for a type.  This is normally
		/// not necessary unless the index becomes corrupt.
		/// </summary>
		/// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void ReIndex<T>() where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.CannotReIndexInTransaction);
				}

				indexManager.RebuildAllIndexes<T>();
			}

		}

		/// <summary>
		/// Remove an index from a class
		/// </summary>
		/// <typeparam name="T">The type of object this index represents - must have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void RemoveIndex<T>(string indexName)
		{
			lock (syncLock) 
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    throw new NinjaDbProException(DatabaseResources.CannotRemoveIndexInTransaction);
				}

				var iType = typeof(T);
				RegisterTypeId(iType);

				indexManager.RemoveIndex(iType, indexName);
			}
		}

		#endregion

		/// <summary>
		/// Opens the database, reads settings from disk, and prepares
		/// everything for database operations.
		/// </summary>
		/// <exception cref="NinjaDbProException">Raised on database related errors</exception>
		public void OpenDatabase()
		{
			lock (syncLock)
			{
				var iIsNew = false;

				// This flag is treated as meaning the instance was disposed, so any open attempt
				// after that throws.
				if (context.isCompressed)
				{
					throw new ObjectDisposedException(GetType().Name);
				}

                VerifyDatabaseIsOpenCorrectly();

				if (IsDatabaseOpen) throw new NinjaDbProException(DatabaseResources.DatabaseIsAlreadyOpen);

				// Type maps and caches are cleared first so a reopen, including the one inside a
				// rollback, does not mix in ids from the earlier session.
				tableIds.Clear();
				context.typeIds.Clear();
				offsetCache.Clear();

                context.pageReader.Clear();
			    context.context = null;

				if (!Storage.DirectoryExists(DatabaseDirectory))
					Storage.CreateDirectory(DatabaseDirectory);

                dataStream = Storage.StreamFactory(GetReadFileNameFull(), FileMode.OpenOrCreate, FileAccess.ReadWrite);
                storageStream = Storage.StreamFactory(GetWriteFileNameFull(), FileMode.OpenOrCreate, FileAccess.ReadWrite);

				// Both files empty means a new database; if only one is empty the code takes the
				// read path for an existing database.
				if (dataStream.Length == 0 && storageStream.Length == 0)
				{
					iIsNew = true;

					//Set the file to the latest database version and AssemblyVersion
					DatabaseFileVersion = DatabaseAssemblyVersion;

					// The version decimal is written first in both files; CheckFileVersion reads
					// it back from the current stream positions.
					WriteDecimalToStream(dataStream, DatabaseFileVersion);
					WriteDecimalToStream(storageStream, DatabaseFileVersion);

					WriteDatabaseStateToStream(storageStream, context.pageWriter);

					context.indexReader = DatabaseMode.Open;
					WriteDatabaseModeToStream(storageStream, context.indexReader);

                    //Save the column type mapping for future use
                    WriteColumnTypeHeaderToStream(storageStream);

					WriteIndexHeaderToStream(storageStream);

					WriteMagicLastGood(storageStream);
				}
				else
				{
					context.pageWriter = ReadDatabaseStateFromStream();
					context.indexReader = ReadDatabaseModeFromStream();

				    ReadColumnTypeInfoFromStream();

                    ReadAppendData();

					// With a transaction left open the data dictionary is not loaded, since the
					// rollback below restores the files and reopens.
					if (context.pageWriter != DatabaseState.TransactionOpen)
					{
						LoadDataDictionary();
					}
				}

				IsDatabaseOpen = true;

				// Index tables are cleared after the files are read, so index data is rebuilt from
				// disk state rather than kept in memory.
				indexManager.ClearTables();

				if (context.pageWriter == DatabaseState.Closed)
				{
					context.pageWriter = DatabaseState.Open;
					WriteDatabaseStateToStream(storageStream, context.pageWriter);
				}
				else if (context.pageWriter == DatabaseState.TransactionOpen)
				{
					//Recover from a previously failed transaction
					IsTransactionOpen = true;
					// A file left in TransactionOpen means a crash mid-transaction; the flag is
					// set so RollbackTransaction's open-transaction check passes.
					RollbackTransaction();
				}
				else if (!iIsNew && !reopening && context.indexReader == DatabaseMode.Open)
				{
					//The database wasn't closed cleanly so to prevent the DB from growing huge
					//pack the DB
				    PackIfNeeded();

                    context.pageReader.Clear();

					WriteDatabaseFile(true);
				}

				context.indexReader = DatabaseMode.Open;
				// The mode is written Open on every open, so if this session also ends without
				// CloseDatabase, the next open detects it.
				WriteDatabaseModeToStream(storageStream, context.indexReader);

				//Handle an assembly version difference
				if (!iIsNew)
				{
					// New files already carry the current version, so only existing files are
					// checked.
					CheckFileVersion(DatabaseAssemblyVersion);
				}
			}
		}

		/// <summary>
		/// Ensures that the file version and assembly version are the same
		/// </summary>
		/// <param name="database">The version number (keep them the same)</param>
		private void CheckFileVersion(decimal database)
		{
			decimal readFileAssemblyVersion = ReadDecimalFromStream(dataStream);
			decimal writeFileAssemblyVersion = ReadDecimalFromStream(storageStream);

            //Files older than version 2.21 get their table index cleared
		    if (readFileAssemblyVersion < (decimal) 2.21)
                Truncate<TableIndex>();

			//Commit a copy of the assemblies
			if (readFileAssemblyVersion != database)
			{
				WriteDecimalToStream(dataStream, DatabaseAssemblyVersion);
			}

			//Commit a copy of the assemblies
			if (writeFileAssemblyVersion != database)
			{
				WriteDecimalToStream(storageStream, DatabaseAssemblyVersion);
			}

			// Both files are stamped with DatabaseAssemblyVersion, while the property takes the
			// argument; callers pass DatabaseAssemblyVersion so the two match.
			DatabaseFileVersion = database;
		}

		/// <summary>
		/// Closes the database, disposed of objects, writes settings to disk
		/// </summary>
		/// <exception cref="NinjaDbProException">Raised on database related errors</exception>
		public void CloseDatabase()
		{
			lock (syncLock)
			{
				if (!IsDatabaseOpen)
					throw new NinjaDbProException(DatabaseResources.DatabaseNotOpen);

				//Roll back any open transaction
				if (IsTransactionOpen)
				{
					// An open transaction is discarded on close, never committed.
					RollbackTransaction();
				}

				//Mark the database as cleanly closed
				context.pageWriter = DatabaseState.Closed;
				context.indexReader = DatabaseMode.Closed;

				WriteDatabaseFile(false);

                CloseStreams();

                context.context = null;

				//Free up memory
                storage.Clear();
				indexManager.ClearTables();

				IsDatabaseOpen = false;
			}
		}

		/// <summary>
		/// Use a Linq query syntax to query a table in a database
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		public ObjectQuery<T> CreateObjectQuery<T>() where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				var iType = typeof(T);

				// A type never stored has no table id, so the query runs over an empty key list
				// instead of throwing.
				if (!tableIds.ContainsKey(iType))
				{
					return new ObjectQuery<T>(new List<long>(), this);
				}
				
				var iTypeCount = tableIds[iType];
				
				// The dictionary is read from the write stream on every call, so the query sees
				// the current on-disk keys.
				var iDataDictionary = ReadBinaryArchiveDictionary(storageStream);

				return new ObjectQuery<T>(iDataDictionary.GetDictionaryByPosition(iTypeCount), this);
			}
		}

		/// <summary>
		/// Create a new index query on this database - very fast
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index to search</param>
		public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName) where T : class, new()
		{
			lock (syncLock) 
			{
				VerifyDatabaseIsOpen();

				indexManager.ClearLazyValues<T>(indexName);

				return indexManager.QuerySingleIndex<T, TIndex>(indexName);
			}
		}

		/// <summary>
		/// Create a new composite index query on this database - very fast
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index to search</param>
		public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName) where T : class, new()
		{
			lock (syncLock) 
			{
				VerifyDatabaseIsOpen();

				indexManager.ClearLazyValues<T>(indexName);

				return indexManager.QueryCompositeIndex<T>(indexName);
			}
		}

		/// <summary>
		/// Create a new index query on this database - very fast.
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index to search</param>
		/// <param name="valueToFind">The value you want to find</param>
		public List<SingleIndexRecord<T, TIndex>> CreateIndexQuery<T, TIndex>(string indexName, TIndex valueToFind) where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				indexManager.ClearLazyValues<T>(indexName);

				return indexManager.QuerySingleIndexExact<T, TIndex>(indexName, valueToFind);
			}
		}

		/// <summary>
		/// Create a new composite index query on this database - very fast
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The name of the index to search</param>
		/// <param name="valuesToFind">The values you want to find in order</param>
		public List<CompositeIndexRecord<T>> CreateCompositeIndexQuery<T>(string indexName, List<object> valuesToFind) where T : class, new()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				indexManager.ClearLazyValues<T>(indexName);

				return indexManager.QueryCompositeIndexExact<T>(indexName, valuesToFind);
			}
		}

		/// <summary>
		/// Clear all of the internal caches.  If you load everything from the database and don't want
		/// all of it to be locked in memory you would call this function after you are done with it
		/// </summary>
        public void ClearLazyLoadedValues()
		{
            // Unlike the other public members this takes no lock and does not check that the
            // database is open.
            indexManager.ClearAllLazyValues();
		}

		/// <summary>
		/// Load all the records in the database for the specified type using an index sorted by the ordering
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="ascending">Ascending or descending sort order</param>
		/// <param name="indexName">The index name</param>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public List<T> LoadAllByIndex<T>(string indexName, bool ascending) where T : class, new()
		{
            // Page 1 with int.MaxValue as size gives Skip(0) and Take of every key, so all records
            // load.
            return LoadPageByIndex<T>(indexName, 1, int.MaxValue, ascending);
		}

		/// <summary>
		/// Load a page of records in the database for the specified type using an index sorted by the ordering.
		/// NOTE: This returns the objects the order they appear in the index
		/// </summary>
		/// <typeparam name="T">The database type of object. Must be of type class and have an empty constructor</typeparam>
		/// <param name="indexName">The index name</param>
		/// <param name="pageNumber">The page number to view</param>
		/// <param name="pageSize">How many records are on a page</param>
		/// <param name="ascending">Ascending or descending sort order</param>
		/// <exception cref="NinjaDbProException">Raised on database related errors</exception>
		public List<T> LoadPageByIndex<T>(string indexName, int pageNumber, int pageSize, bool ascending) where T : class, new()
		{
            // Paging parameters are checked before the lock is taken, so bad arguments fail
            // without waiting on other callers.
            CheckPagingParameters(pageNumber, pageSize);

			lock (syncLock) 
			{
				VerifyDatabaseIsOpen();

				IEnumerable<long> iValues;

				if (ascending) iValues = indexManager.GetPrimaryKeys<T>(indexName);
				else iValues = indexManager.GetPrimaryKeysDescending<T>(indexName);
				
				// Pages start at 1: page 3 with size 20 skips 40 keys and takes keys 41 to 60.
				iValues = iValues.Skip((pageNumber - 1) * pageSize).Take(pageSize);

				// Each key is loaded one by one through Load<T>, in index order, so a page costs
				// one load per record.
				return iValues.Select(new Func<long, T>(Load<T>)).ToList();
			}
		}

		/// <summary>
		/// Totally delete the entire database
		/// </summary>
        /// <exception cref="NinjaDbProException">Raised on database related errors</exception>
        public void DeleteEntireDatabase()
		{
			lock (syncLock)
			{
                //Ensure database is closed
				if (IsDatabaseOpen)
					throw new NinjaDbProException(DatabaseResources.CannotDeleteEntireDatabaseWhenOpen);

			    //Delete all the files
				if (Storage.DirectoryExists(DatabaseDirectory))
				{
					if (Storage.FileExists(GetReadFileNameFull()))
						Storage.DeleteFile(GetReadFileNameFull());

					if (Storage.FileExists(GetWriteFileNameFull()))
						Storage.DeleteFile(GetWriteFileNameFull());

					// The index file is deleted alongside the read and write files; files are
					// removed only when each one exists.
					if (Storage.FileExists(context.indexWriter.GetFileNameFull()))
						Storage.DeleteFile(context.indexWriter.GetFileNameFull());

                    //Clear the lazy loaded values if the database is ever opened again
				    context.context = null;
				}
			}
		}

		/// <summary>
		/// Reduce the size of the database
		/// </summary>
		public long Pack()
		{
			lock (syncLock)
			{
				VerifyDatabaseIsOpen();

				if (IsTransactionOpen)
				{
                    // Packing is refused while a transaction is open, since compaction rewrites
                    // the files the rollback restores from.
                    throw new NinjaDbProException(DatabaseResources.TransactionMustBeOpen);
				}

				return CompactDatabaseFile();
			}
		}

        /// <summary>
        /// Returns true when the object has no flag property or its flag is set,
        /// otherwise true only when its primary key is still zero
        /// </summary>
        /// <param name="objToSave"></param>
        /// <returns></returns>
	    private bool ShouldSkipRecord(object objToSave)
        {
            var iType = objToSave.GetType();

            // A missing flag property or a true flag means skip; only a false flag goes on to the
            // key check.
            var iHasChanged = GetCaptionFlagProperty(iType);
            
            if (!(iHasChanged is PropertyInfo) || (bool) (iHasChanged as PropertyInfo).GetValue(objToSave, null))
            {
                return true;
            }

            var iID = GetPrimaryKeyProperty(iType);
            // The key is converted to long so any integer key type compares with zero; a zero key,
            // never assigned, means skip as well.
            var iObjID = Convert.ToInt64((iID as PropertyInfo).GetValue(objToSave, null));

	        return iObjID == 0;
        }

		#endregion


	}
}

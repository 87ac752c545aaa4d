/*
 * Rewrites the database's storage files through a journal stream. WriteDatabase writes the header,
 * type map, index and free-space sections to the journal. When IsClean holds it copies the
 * remaining record bytes unchanged; otherwise it calls CompactRecords, which drops records whose
 * relation path reaches a row listed in PageOffsets. The schema stream is then recreated from the
 * journal and the journal is deleted. CompactFile does the same for the data stream and reports
 * the bytes saved, while the reflection helpers cache per-type field, property and foreign-key
 * lists in static dictionaries under locks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
namespace KellermanSoftware.NinjaDatabasePro 
{
	using Caching;

	public sealed partial class NinjaDbPro : IDisposable
	{
		/// <summary>
		/// Both walker callbacks are run over every record, and the loops below then read
		/// walker.childCache and walker.visitedRows. Each cached record is either dropped
		/// (AfterDelete triggers fired, space tracked) or appended to target. Surviving visited
		/// rows are appended with their keys unless pendingEntries already matches them.
		/// </summary>
		private void CompactRecords(IStorageStream source, IStorageStream target)
		{
			var walker = new CascadeDeleteWalker();
			walker.stream = target;
			walker.owner = this;
			walker.childCache = new Dictionary<int, Dictionary<long, long>>();
			walker.visitedRows = new List<ListElement>();
			var deleteRecord = new Func<IStorageStream, bool>(walker.DeleteRecord);
			var collectRow = new Func<IStorageStream, bool>(walker.CollectRow);
			// Without an index, source is scanned sequentially with currentTable and Layout reset
			// to null. With an index, each entry or mapping is loaded into currentTable or Layout
			// and the same callback is invoked with a null stream.
			if (schema.Index == null)
			{
				currentTable = null;
				schema.Layout = null;
				ScanRecords(source, deleteRecord, collectRow);
			}
			else
			{
				foreach (object item in schema.Index.GetEntries(null))
				{
					currentTable = (ExpiringEntry)item;
					// The index is consumed here: each entry is removed as it is visited, and
					// Clear after the mappings loop empties the rest.
					schema.Index.Remove(((ExpiringEntry)item).Count(), ((ExpiringEntry)item).Start());
					deleteRecord(null);
				}
				foreach (var mapping in schema.Index.GetMappings())
				{
					schema.Layout = mapping.GetOwner();
					collectRow(null);
				}
				schema.Index.Clear();
			}
			var removed = new List<ListElement>();
			// One CachedEntry instance is reused for every pair and captured by rowMatcher, so the
			// matcher only reflects the pair currently being processed.
			var cachedEntry = new CachedEntry();
			foreach (var pair in walker.childCache)
			{
				cachedEntry.entry = pair;
				var rowMatcher = new CachedRowMatcher();
				rowMatcher.cachedEntry = cachedEntry;
				rowMatcher.walker = walker;
				foreach (var rowId in pair.Value.Keys)
				{
					rowMatcher.rowId = rowId;
					if (HasRelationPath(pair.Key, rowId, walker.visitedRows))
					{
						removed.AddRange(walker.visitedRows.Where(rowMatcher.Matches));
						schema.RecordCount = schema.RecordCount + 1;
						var type = GetTypeById(pair.Key);
						FireTriggers(type, (object)rowId, TriggerAction.AfterDelete);
						TrackUnusedSpace(pair.Key, rowId);
					}
					else
					{
						// walker.childCache[pair.Key][rowId] is the same value as
						// pair.Value[rowId].
						AppendRecord(walker.stream, pair.Key, rowId, walker.childCache[pair.Key][rowId]);
					}
				}
			}
			var copyContext = new RecordCopyContext();
			copyContext.walker = walker;
			foreach (var element in walker.visitedRows)
			{
				copyContext.element = element;
				if (!removed.Contains(copyContext.element))
				{
					if (!pendingEntries.Any(copyContext.Matches))
					{
						AppendRecordWithKey(walker.stream, copyContext.element.GetTableId(), copyContext.element.GetColumnId(), copyContext.element.GetRecordId(), copyContext.element.GetParentRecordId(), copyContext.element.GetOffset(), copyContext.element.GetLength());
					}
				}
			}
			pendingEntries.Clear();
		}
		/// <summary>
		/// True only when there are no free pages, page offsets, pending entries or record offsets.
		/// WriteDatabase then copies record bytes verbatim instead of compacting.
		/// </summary>
		private bool IsClean()
		{
			return schema.FreePages.Count == 0 && schema.PageOffsets.Count == 0 && pendingEntries.Count == 0 && recordOffsets.Count == 0;
		}
		private void ApplyIndexChanges()
		{
			// PageOffsets is snapshotted before Clear, so the loop walks the old contents while
			// the live map starts empty. Tables with no index names are skipped, and index files
			// are saved only outside a transaction.
			var pointerCollection = new Dictionary<int, List<long>>(schema.PageOffsets);
			schema.PageOffsets.Clear();
			foreach (var item in pointerCollection)
			{
				var kvp = item;
				if (changeLog.GetIndexNames(kvp.Key).Count > 0)
				{
					foreach (var instance in item.Value)
					{
						changeLog.DeleteFromIndexes(kvp.Key, instance);
					}
					if (!IsTransactionOpen)
					{
						changeLog.SaveIfDirty(kvp.Key);
					}
				}
			}
		}
		private long CompactFile()
		{
			long saved;
			var scanContext = new SchemaScanContext();
			scanContext.owner = this;
			// lengthMap and bulkBuffer are emptied before LoadTable fills the scan context.
			lengthMap.Clear();
			bulkBuffer.Clear();
			scanContext.table = LoadTable(storageStream);
			var streamContext = new StreamContext();
			// FileMode.Create truncates any leftover journal. The version number is written first
			// so the copy starts with a valid header.
			streamContext.stream = schema.Storage.StreamFactory(GetJournalFilePath(), FileMode.Create, FileAccess.ReadWrite);
			try
			{
				var compaction = new CompactionContext();
				compaction.streamContext = streamContext;
				compaction.scanContext = scanContext;
				WriteDecimal(streamContext.stream, DatabaseFileVersion);
				compaction.offsets = new Dictionary<int, Dictionary<long, long>>();
				var copyEntry = new Func<IStorageStream, bool>(compaction.CopyEntry);
				var copyLayout = new Func<IStorageStream, bool>(compaction.CopyLayout);
				if (schema.Index == null)
				{
					currentTable = null;
					schema.Layout = null;
					storageStream.Seek(GetDataStartOffset(), SeekOrigin.Begin);
					ScanRecords(storageStream, copyEntry, copyLayout);
				}
				else
				{
					foreach (object item in scanContext.table.GetEntries(null))
					{
						currentTable = item as ExpiringEntry;
						copyEntry(null);
					}
					foreach (var mapping in scanContext.table.GetMappings())
					{
						schema.Layout = mapping.GetOwner();
						copyLayout(null);
					}
				}
				// The saved amount is the old length minus the journal length. For example, a
				// 10,000-byte data file rewritten into 7,500 bytes returns 2,500.
				saved = schema.DataStream.Length - streamContext.stream.Length;
				schema.DataStream.Dispose();
				schema.DataStream = schema.Storage.StreamFactory(GetDataFilePath(), FileMode.Create, FileAccess.ReadWrite);
				streamContext.stream.Seek(0, SeekOrigin.Begin);
				schema.Storage.CopyStream(streamContext.stream, schema.DataStream);
			}
			finally
			{
				// The journal is disposed even on failure. DeleteFile below runs only if the copy
				// completed.
				if (streamContext.stream != null)
				{
					streamContext.stream.Dispose();
				}
			}
			schema.Storage.DeleteFile(GetJournalFilePath());
			return saved;
		}
		/// <summary>
		/// Rebuilds bulkBuffer as a list of gaps between the records of writeStream. Scanning
		/// starts at byte 8 because the first 8 bytes are never free.
		/// </summary>
		private void AddFreeSpaceBlocks(IStorageStream writeStream)
		{
			var indexTableId = GetTableId(typeof(TableIndex));
			bulkBuffer.Clear();
			var blockCollection = (List<ExpiringEntry>)LoadTable(writeStream).GetEntries(null);
			long lastNodePosition;
			bool lastNodeWasIndex;
			if (blockCollection.Count > 0)
			{
				lastNodePosition = 8L;
				lastNodeWasIndex = false;
				foreach (var blockNode in blockCollection)
				{
					if (lastNodePosition < blockNode.End())
					{
						// A gap directly after an index-table record is marked PartialGap. Example
						// with records at 8 (size 20) and 40 (size 10) in a 60-byte file: 8<8 is
						// false and the cursor moves to 28. Then Gap(28,12) is added and the
						// cursor moves to 50. Finally the tail adds Gap(50,10).
						var freeBlock = new StorageEntry(lastNodeWasIndex ? BlockKind.PartialGap : BlockKind.Gap, lastNodePosition, blockNode.End() - lastNodePosition);
						bulkBuffer.Add(freeBlock);
					}
					lastNodePosition = blockNode.End() + ReadRecordSize(schema.DataStream, blockNode.End());
					lastNodeWasIndex = blockNode.Count() == indexTableId;
				}
				if (lastNodePosition < DataFileSize)
				{
					var deletedItem = new StorageEntry(BlockKind.Gap, lastNodePosition, DataFileSize - lastNodePosition);
					bulkBuffer.Add(deletedItem);
				}
				return;
			}
			// With no records, everything past byte 8 becomes one gap. A file of 8 bytes or fewer
			// yields an empty list.
			if (DataFileSize > 8L)
			{
				var deletedItem = new StorageEntry(BlockKind.Gap, 8L, DataFileSize - 8L);
				bulkBuffer.Add(deletedItem);
			}
		}
		private static byte[] ConcatenateBytes(byte[][] x)
		{
			var largestSize = 0;
			// Lengths are summed first so a single buffer is allocated. For inputs of 2 and 3
			// bytes, this gives a 5-byte result with the second array at offset 2.
			for (var i = 0; i < x.GetLength(0); i++)
			{
				largestSize += x[i].Length;
			}
			var outputBuffer = new byte[largestSize];
			var offset = 0;
			for (var i = 0; i < x.GetLength(0); i++)
			{
				x[i].CopyTo(outputBuffer, offset);
				offset += x[i].Length;
			}
			return outputBuffer as byte[];
		}
		internal int GetTableId(Type type)
		{
			// Unregistered types return -1 rather than throwing.
			if (tableIds.ContainsKey(type))
			{
				return tableIds[type];
			}
			return -1;
		}
		internal static IEnumerable<FieldInfo> GetCachedFields(Type objType)
		{
			// The lock makes the check-and-add atomic, so concurrent callers never add the same
			// type twice. The filtered list is materialized once and reused.
			lock (fieldCache)
			{
				if (fieldCache.ContainsKey(objType))
				{
					return fieldCache[objType];
				}
				var fieldsEnumerable = objType.GetFields(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy | BindingFlags.SetField).Where(IsColumnField);
				var fields = fieldsEnumerable.ToList();
				fieldCache.Add(objType, fields);
				return fields;
			}
		}
		internal static List<PropertyInfo> GetCachedProperties(Type objType)
		{
			lock (propertyCache)
			{
				if (propertyCache.ContainsKey(objType))
				{
					return propertyCache[objType];
				}
				var properties = objType.GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.FlattenHierarchy).Where(IsWritableColumnProperty);
				var propsEnumerable = properties.ToList();
				propertyCache.Add(objType, propsEnumerable);
				return propsEnumerable as List<PropertyInfo>;
			}
		}
		private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type objType)
		{
			// GetCachedFields takes the fieldCache lock while this lock is held. Only the first
			// ForeignKeyAttribute on each field is recorded.
			lock (fieldRelationCache)
			{
				if (fieldRelationCache.ContainsKey(objType))
				{
					return fieldRelationCache[objType];
				}
				var relationshipFields = new List<KeyValuePair<FieldInfo, Relationship>>();
				var fields = GetCachedFields(objType);
				foreach (var fieldInfo in fields)
				{
					var attrib = fieldInfo.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
					if (attrib is ForeignKeyAttribute[] && (attrib as ForeignKeyAttribute[]).Length > 0)
					{
						relationshipFields.Add(new KeyValuePair<FieldInfo, Relationship>(fieldInfo, attrib[0].Relationship));
					}
				}
				fieldRelationCache.Add(objType, relationshipFields);
				return relationshipFields;
			}
		}
		private Type GetTypeById(int tableId)
		{
			var filter = new TypeIdFilter();
			filter.tableId = tableId;
			var whereResult = tableIds.Where(filter.Matches);
			// Returns the first type registered under tableId, or null when none matches.
			return whereResult.Select(GetTableKey).FirstOrDefault();
		}
		private void CommitChanges()
		{
			// A full rewrite happens only when tables were added or page offsets are pending.
			// Otherwise the file is just flushed, and only when no transaction is open.
			if (hasNewTables || (schema.PageOffsets.Count > 0))
			{
				WriteDatabase(false);
			}
			else
			{
				if (!IsTransactionOpen)
				{
					Flush();
				}
			}
		}
		private void WriteDatabase(bool x)
		{
			var p = false;
			// storageStream is positioned at the data start before the header sections are
			// written, so the later CopyStream copies only record bytes.
			storageStream.Seek(GetDataStartOffset(), SeekOrigin.Begin);
			object a = schema.Storage.StreamFactory(GetJournalFilePath(), FileMode.Create, FileAccess.ReadWrite);
			using (var tempBkStream = a as IStorageStream)
			{
				WriteDecimal(tempBkStream, DatabaseFileVersion);
				WriteStatus(tempBkStream, schema.SegmentIndex);
				WriteMode(tempBkStream, schema.BlockIndex);
				WriteTypeMap(tempBkStream);
				WriteIndex(tempBkStream);
				WriteFreeSpaces(tempBkStream);
				if (IsClean() && !x)
				{
					// Record offsets in the index shift by the header size difference. With the
					// journal at 500 and storage at 420, every offset moves by +80.
					if (storageStream.Length > storageStream.Position)
					{
						if (schema.Index != null)
						{
							var current = tempBkStream.Position;
							var chpos = storageStream.Position;
							var difference = current - chpos;
							schema.Index.ShiftOffsets(difference);
						}
						schema.Storage.CopyStream(storageStream, tempBkStream);
					}
				}
				else
				{
					CompactRecords(storageStream, tempBkStream);
					// p remembers that records were compacted, so ApplyIndexChanges runs after the
					// rewrite completes.
					p = true;
					if (IsTransactionOpen)
					{
						// Inside a transaction, each pending record's Record block is merged into
						// free space and its index entry removed. Outside one, free space is
						// rebuilt from the written journal.
						var pointerCollection = schema.PageOffsets;
						foreach (var kvp in pointerCollection)
						{
							foreach (var instance in kvp.Value)
							{
								var pointerPosition = FindIndexEntry(kvp.Key, instance);
								if (pointerPosition != null)
								{
									object node = bulkBuffer.Find(BlockKind.Record, pointerPosition.Value);
									if (node is StorageEntry)
									{
										MergeFreeSpace(node as StorageEntry);
									}
									RemoveIndexEntry(kvp.Key, instance);
								}
							}
						}
					}
					else
					{
						AddFreeSpaceBlocks(tempBkStream);
					}
					recordOffsets.Clear();
				}
				// The schema file is recreated empty and refilled from the journal before the
				// journal is deleted.
				storageStream.Dispose();
				storageStream = schema.Storage.StreamFactory(GetSchemaFilePath(), FileMode.Create, FileAccess.ReadWrite);
				tempBkStream.Seek(0, SeekOrigin.Begin);
				schema.Storage.CopyStream(tempBkStream, storageStream);
			}
			schema.Storage.DeleteFile(GetJournalFilePath());
			hasNewTables = false;
			if (p)
			{
				ApplyIndexChanges();
			}
			Flush();
		}
		/// <summary>
		/// Breadth-first search from the rows matching the table and record. It returns true once a
		/// reached row is listed in PageOffsets. Each row is enqueued at most once, so cyclic links
		/// between rows do not keep the queue from emptying.
		/// </summary>
		private bool HasRelationPath(int tableId, long recordId, IEnumerable<ListElement> collection)
		{
			var matcher = new KeyPairMatcher();
			matcher.tableId = tableId;
			matcher.recordId = recordId;
			var nodes = new Queue<ListElement>();
			var visited = new HashSet<ListElement>();
			foreach (var fItem in collection.Where(matcher.Matches))
			{
				visited.Add(fItem);
				nodes.Enqueue(fItem);
			}
			while (nodes.Count != 0)
			{
				var step = new RelationStep();
				step.matcher = matcher;
				step.current = nodes.Dequeue();
				if (schema.PageOffsets.ContainsKey(step.current.GetTableId()) && 
				    schema.PageOffsets[step.current.GetTableId()].Contains(step.current.GetRecordId()))
				{
					return true;
				}

				foreach (var column in collection.Where(step.IsChild))
				{
					if (visited.Add(column))
					{
						nodes.Enqueue(column);
					}
				}
			}
			return false;
		}
	}
}

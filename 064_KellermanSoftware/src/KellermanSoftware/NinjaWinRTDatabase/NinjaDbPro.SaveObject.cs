/*
 * Saves an object and every object reachable from it through foreign-key fields and properties,
 * walking the graph breadth-first from a root ColumnMapping. Each dequeued node has its
 * foreign-key members handed to BeginLoadingController along with the queue, so related objects
 * are added to the walk; members whose object was already visited, compared by reference, are
 * skipped. Each node is then saved with SaveEntryAsync. When the node carries a Relation, it is
 * paired with the matching visited nodes: either an existing key record is updated, or a new
 * RecordKey is collected, and IndexMap is extended. Once the queue is empty, the collected
 * relations are written to the index stream. A transaction opened here is finished with ClearAsync
 * on success, or with InsertRemainingRecordsAsync before the captured exception is rethrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Lets you perform CRUD operations against a pluggable data store.
    /// All operations are deep (they perform cascade style operations through the whole object graph)
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Cancellation is checked once per dequeued node, so a long graph can stop between nodes
        /// but not in the middle of saving one.
        /// </summary>
        public async Task<T> SaveObjectAsync<T>(T objectToSave, CancellationToken cancellationToken) where T : class, new()
        {
            EnsureDatabaseOpen();
            Type entityType = typeof(T);
            // The root is checked before the walk begins; each node, the root included, is checked
            // again inside the loop.
            bool isZeroKey = MetadataCache.IsZeroValue(objectToSave);
            if (isZeroKey)
                CheckConversion(entityType, objectToSave);

            // The root is marked nullable, so when it later appears as a visited relation partner,
            // the messageCatalogs lookups are skipped for it.
            ColumnMapping root = new ColumnMapping();
            root.Value = objectToSave;
            root.DataType = entityType;
            root.IsNullable = true;

            //Put first node in the queue
            Queue<ColumnMapping> queue = new Queue<ColumnMapping>();
            // Nodes are only appended after they have been fully processed. Every membership test
            // scans this whole list, so checking a graph of n nodes grows as n squared.
            List<ColumnMapping> visitedNodes = new List<ColumnMapping>();
            queue.Enqueue(root);

            // This flag stays true until the first node with a zero key is reached, not just for
            // the first node dequeued.
            bool isFirstPass = true;
            // Only a transaction started by this call is finished at the end; a transaction that
            // was already open is left untouched.
            bool transactionStarted = false;
            Exception savedException = null;

            try
            {
                // This holds the key pairs that TryUpdateAsync could not update in place; they are
                // written only after the whole graph has been saved.
                List<RecordKey> newRelations = new List<RecordKey>();

                //Process the queue until it is exhausted
                while (queue.Count > 0)
                {
                    ColumnMapping current;
                    cancellationToken.ThrowIfCancellationRequested();
                    current = queue.Dequeue();

                    //Enqueue all children objects
                    foreach (var field in MetadataCache.GetForeignKeyFields(current.DataType))
                    {
                        object comparisonValue = field.Item1.GetValue(current.Value);

                        //If this node exists in the visited queue
                        if (visitedNodes.Count(v => ReferenceEquals(v.Value, comparisonValue)) > 0)
                            continue;

                        await BeginLoadingController(queue, comparisonValue, field.Item1.FieldType, field.Item2,
                            current.DataType, current.Value).ConfigureAwait(false);
                    }

                    foreach (var property in MetadataCache.GetForeignKeyProperties(current.DataType))
                    {
                        object expectedValue = property.Item1.GetValue(current.Value, null);

                        // A property whose tuple value is 0 must not be null, unless its type name
                        // equals the owning type's name, which lets a self-referencing type end
                        // with a null.
                        if (property.Item2 == 0 && expectedValue == null
                            && current.DataType.Name != property.Item1.PropertyType.Name)
                        {
                            string message = string.Format(MemoryStorage.DecodeString(27, 4, 1902417833),
                                property.Item1.Name, current.DataType.Name);
                            throw new NinjaDbProException(message, new object[0]);
                        }

                        //If this node exists in the visited queue
                        if (visitedNodes.Count(v => ReferenceEquals(v.Value, expectedValue)) > 0)
                            continue;

                        await BeginLoadingController(queue, expectedValue, property.Item1.PropertyType, property.Item2,
                            current.DataType, current.Value).ConfigureAwait(false);
                    }

                    // The check is repeated per node so that each object in the graph gets
                    // CheckConversion, not only the root.
                    isZeroKey = MetadataCache.IsZeroValue(current.Value);
                    if (isZeroKey)
                        CheckConversion(current.DataType, current.Value);

                    if (isFirstPass && isZeroKey)
                    {
                        // A transaction is opened only if none is already open and more nodes are
                        // still queued. A single object with no related objects left in the queue
                        // is saved without one.
                        if (!IsTransactionOpen && queue.Count > 0)
                        {
                            await StartTransaction().ConfigureAwait(false);
                            transactionStarted = true;
                        }

                        isFirstPass = false;
                    }

                    //Save information about node to the database
                    await SaveEntryAsync(current, cancellationToken).ConfigureAwait(false);

                    if (current.Relation.HasValue)
                    {
                        bool isParent = current.Relation.Value == Relationship.Parent;
                        bool isChild = current.Relation.Value == Relationship.Child;

                        // The partners are visited nodes whose Value is the same instance as
                        // current.Default and whose DataType equals current.TargetType.
                        foreach (ColumnMapping visited in visitedNodes.Where(v => ReferenceEquals(v.Value, current.Default) && v.DataType == current.TargetType))
                        {
                            // For a Parent relation, current is the parent and visited is the
                            // child; for a Child relation, the roles are reversed.
                            ColumnMapping parentKey = isParent ? current : visited;
                            ColumnMapping childKey = isChild ? current : visited;
                            int leftIndex = databaseContext.ColumnOffsets[parentKey.DataType];
                            int rightIndex = databaseContext.ColumnOffsets[childKey.DataType];

                            if (!visited.IsNullable)
                            {
                                // Where is deferred, so this query and the one reassigned below
                                // are evaluated after the preceding Collect call has been awaited.
                                IEnumerable<RecordKey> existing = messageCatalogs.Where(k => k.GetKeyId() == leftIndex && k.GetRank() == rightIndex && k.GetOffset() == childKey.Expiry);
                                if (isParent && !existing.Any())
                                {
                                    await CollectRecordKeysAsync(leftIndex, rightIndex, childKey.Expiry).ConfigureAwait(false);
                                }

                                existing = messageCatalogs.Where(k => k.GetKeyId() == leftIndex && k.GetRank() == rightIndex && k.GetKeyValue() == parentKey.Expiry);
                                if (isChild && !existing.Any())
                                {
                                    await CollectMatchingRecordsAsync(leftIndex, rightIndex, parentKey.Expiry).ConfigureAwait(false);
                                }
                            }

                            // When TryUpdateAsync returns false, the pair is queued with both
                            // Expiry and both Offset values, in parent then child order.
                            bool updated = await TryUpdateAsync(leftIndex, rightIndex, parentKey.Expiry, childKey.Expiry).ConfigureAwait(false);

                            if (!updated)
                            {
                                newRelations.Add(new RecordKey(leftIndex, rightIndex, parentKey.Expiry, childKey.Expiry,
                                    parentKey.Offset, childKey.Offset));
                            }

                            // IndexMap maps a parent column offset to its distinct child offsets.
                            // IsDirty is set only when a new parent key is added, not when a child
                            // is appended to an existing list.
                            if (databaseContext.IndexMap.ContainsKey(leftIndex))
                            {
                                List<int> children = databaseContext.IndexMap[leftIndex];
                                if (!children.Contains(rightIndex))
                                    children.Add(rightIndex);
                            }
                            else
                            {
                                databaseContext.IndexMap.Add(leftIndex, new List<int> { rightIndex });
                                databaseContext.IsDirty = true;
                            }
                        }
                    }

                    visitedNodes.Add(current);
                }

                // The store is loaded once and shared by every write that follows.
                CacheStore cacheStore = await LoadDatabaseAsync().ConfigureAwait(false);

                foreach (RecordKey relation in newRelations)
                {
                    // The six values are passed in the same order the RecordKey constructor
                    // received them.
                    await StreamWriter.WriteRecordAsync(databaseContext.IndexStream, relation.GetKeyId(), relation.GetRank(),
                        relation.GetKeyValue(), relation.GetOffset(), relation.GetKeyLimit(), relation.GetRevision(),
                        cacheStore).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                // The exception is kept so the cleanup call below can run before it is rethrown.
                savedException = ex;
            }

            if (savedException != null)
            {
                // The cleanup runs only if this call started the transaction and it is still open.
                if (IsTransactionOpen && transactionStarted)
                {
                    await InsertRemainingRecordsAsync().ConfigureAwait(false);
                }

                throw savedException;
            }

            // On success, a transaction started here is finished with ClearAsync before the root
            // value is returned.
            if (IsTransactionOpen && transactionStarted)
            {
                await ClearAsync().ConfigureAwait(false);
            }

            return (T)root.Value;
        }
    }
}

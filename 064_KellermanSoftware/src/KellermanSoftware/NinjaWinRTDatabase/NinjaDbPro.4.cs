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
        public async Task<T> SaveObjectAsync<T>(T objectToSave, CancellationToken cancellationToken) where T : class, new()
        {
            EnsureDatabaseOpen();
            Type entityType = typeof(T);
            // The root's zero key is checked before the walk begins; each node, including the root
            // again, is checked in the loop at line 91.
            bool isZeroKey = MetadataCache.IsZeroValue(objectToSave);
            if (isZeroKey)
                CheckConversion(entityType, objectToSave);

            // The root is marked nullable, so the page calls at line 123 are never made with the
            // root as the visited node.
            ColumnMapping root = new ColumnMapping();
            root.Value = objectToSave;
            root.DataType = entityType;
            root.IsNullable = true;

            //Put first node in the queue
            Queue<ColumnMapping> queue = new Queue<ColumnMapping>();
            // This is a list scanned linearly for every field and property, so the walk costs
            // roughly the node count squared.
            List<ColumnMapping> visitedNodes = new List<ColumnMapping>();
            queue.Enqueue(root);

            bool isFirstPass = true;
            bool transactionStarted = false;
            Exception savedException = null;

            // Every failure inside this block, including cancellation, is captured rather than
            // thrown, so the transaction handling below always runs.
            try
            {
                // Links that TryUpdateAsync could not update are buffered here and written only
                // after the whole graph has been walked.
                List<RecordKey> newRelations = new List<RecordKey>();

                //Process the queue until it is exhausted
                while (queue.Count > 0)
                {
                    EntityContext<T> entityContext = new EntityContext<T>();
                    // Cancellation is checked once per dequeued node, so an entry that is already
                    // being saved completes before cancellation takes effect.
                    cancellationToken.ThrowIfCancellationRequested();
                    entityContext.Key = queue.Dequeue();

                    //Enqueue all children objects
                    foreach (var field in MetadataCache.GetForeignKeyFields(entityContext.Key.DataType))
                    {
                        FieldContext<T> fieldContext = new FieldContext<T>();
                        fieldContext.KeyMatcher = entityContext;
                        fieldContext.ComparisonValue = field.Item1.GetValue(entityContext.Key.Value);

                        //If this node exists in the visited queue
                        if (visitedNodes.Count(fieldContext.Matches) > 0)
                            continue;

                        await SaveRelationshipAsync(queue, fieldContext.ComparisonValue, field.Item1.FieldType, field.Item2,
                            entityContext.Key.DataType, entityContext.Key.Value).ConfigureAwait(false);
                    }

                    foreach (var property in MetadataCache.GetForeignKeyProperties(entityContext.Key.DataType))
                    {
                        ExpectedValueFilter<T> valueFilter = new ExpectedValueFilter<T>();
                        valueFilter.Comparer = entityContext;
                        valueFilter.ExpectedValue = property.Item1.GetValue(entityContext.Key.Value, null);

                        // A null reference throws when Item2 is zero, unless the property's type
                        // name matches the owning type, so self-references by name are exempt.
                        if (property.Item2 == 0 && valueFilter.ExpectedValue == null
                            && entityContext.Key.DataType.Name != property.Item1.PropertyType.Name)
                        {
                            string message = string.Format(MemoryStorage.DecodeString(27, 4, 1902417833),
                                property.Item1.Name, entityContext.Key.DataType.Name);
                            throw new NinjaDbProException(message, new object[0]);
                        }

                        //If this node exists in the visited queue
                        if (visitedNodes.Count(valueFilter.MatchesValue) > 0)
                            continue;

                        await SaveRelationshipAsync(queue, valueFilter.ExpectedValue, property.Item1.PropertyType, property.Item2,
                            entityContext.Key.DataType, entityContext.Key.Value).ConfigureAwait(false);
                    }

                    isZeroKey = MetadataCache.IsZeroValue(entityContext.Key.Value);
                    if (isZeroKey)
                        CheckConversion(entityContext.Key.DataType, entityContext.Key.Value);

                    // The transaction decision is made once, on the first node with a zero key,
                    // and only when further nodes are still queued and no transaction is open yet.
                    if (isFirstPass && isZeroKey)
                    {
                        if (!IsTransactionOpen && queue.Count > 0)
                        {
                            await CloseAsync().ConfigureAwait(false);
                            transactionStarted = true;
                        }

                        isFirstPass = false;
                    }

                    //Save information about node to the database
                    await SaveEntryAsync(entityContext.Key, cancellationToken).ConfigureAwait(false);

                    if (entityContext.Key.Relation.HasValue)
                    {
                        bool isParent = entityContext.Key.Relation.Value == Relationship.Parent;
                        bool isChild = entityContext.Key.Relation.Value == Relationship.Child;

                        // Each earlier node that matches the current one gets a link, with parent
                        // and child taken from the current node's Relation.
                        foreach (ColumnMapping visited in visitedNodes.Where(entityContext.Matches))
                        {
                            RelationContext<T> relationContext = new RelationContext<T>();
                            relationContext.Comparer = entityContext;
                            relationContext.ParentKey = isParent ? entityContext.Key : visited;
                            relationContext.ChildKey = isChild ? entityContext.Key : visited;
                            relationContext.LeftIndex = databaseContext.ColumnOffsets[relationContext.ParentKey.DataType];
                            relationContext.RightIndex = databaseContext.ColumnOffsets[relationContext.ChildKey.DataType];

                            // The page calls run only when the visited node is not nullable, and
                            // only when no catalog entry exists yet for that key.
                            if (!visited.IsNullable)
                            {
                                IEnumerable<RecordKey> existing = messageCatalogs.Where(relationContext.MatchesChildKey);
                                if (isParent && !existing.Any())
                                {
                                    await MovePageAsync(relationContext.LeftIndex, relationContext.RightIndex,
                                        relationContext.ChildKey.Expiry).ConfigureAwait(false);
                                }

                                existing = messageCatalogs.Where(relationContext.MatchesParentKey);
                                if (isChild && !existing.Any())
                                {
                                    await UpdatePageAsync(relationContext.LeftIndex, relationContext.RightIndex,
                                        relationContext.ParentKey.Expiry).ConfigureAwait(false);
                                }
                            }

                            bool updated = await TryUpdateAsync(relationContext.LeftIndex, relationContext.RightIndex,
                                relationContext.ParentKey.Expiry, relationContext.ChildKey.Expiry).ConfigureAwait(false);

                            if (!updated)
                            {
                                newRelations.Add(new RecordKey(relationContext.LeftIndex, relationContext.RightIndex,
                                    relationContext.ParentKey.Expiry, relationContext.ChildKey.Expiry,
                                    relationContext.ParentKey.Offset, relationContext.ChildKey.Offset));
                            }

                            // Each table is recorded at most once in a parent's child list, so
                            // repeated saves do not add duplicates.
                            if (databaseContext.IndexMap.ContainsKey(relationContext.LeftIndex))
                            {
                                List<int> children = databaseContext.IndexMap[relationContext.LeftIndex];
                                if (!children.Contains(relationContext.RightIndex))
                                    children.Add(relationContext.RightIndex);
                            }
                            else
                            {
                                databaseContext.IndexMap.Add(relationContext.LeftIndex, new List<int> { relationContext.RightIndex });
                                databaseContext.IsDirty = true;
                            }
                        }
                    }

                    // A node is added to the visited list only after its links are written, so it
                    // never matches itself.
                    visitedNodes.Add(entityContext.Key);
                }

                // The buffered links are written after LoadDatabaseAsync so that every record is
                // written with the same cache store.
                CacheStore cacheStore = await LoadDatabaseAsync().ConfigureAwait(false);

                foreach (RecordKey relation in newRelations)
                {
                    await StreamWriter.WriteRecordAsync(databaseContext.IndexStream, relation.GetKeyId(), relation.GetRank(),
                        relation.GetKeyValue(), relation.GetOffset(), relation.GetKeyLimit(), relation.GetRevision(),
                        cacheStore).ConfigureAwait(false);
                }
            }
            catch (Exception ex)
            {
                savedException = ex;
            }

            // The exception is held and handled here because C# 5 does not allow await inside a
            // catch block, and the transaction must be finished before rethrowing.
            if (savedException != null)
            {
                // Only a transaction this call opened itself is acted on, so one the caller opened
                // is left for the caller to finish.
                if (IsTransactionOpen && transactionStarted)
                {
                    await CommitAsync().ConfigureAwait(false);
                }

                throw savedException;
            }

            // On success, the transaction is finished only if this call opened it.
            if (IsTransactionOpen && transactionStarted)
            {
                await ClearAsync().ConfigureAwait(false);
            }

            // The value held by the root mapping is returned once the save has completed without
            // error.
            return (T)root.Value;
        }
    }
}

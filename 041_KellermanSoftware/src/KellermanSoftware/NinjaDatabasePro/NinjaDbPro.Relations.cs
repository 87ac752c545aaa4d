/*
 * Saves, rewrites and reloads entities along with the stored links between related tables.
 * InsertEntity and UpdateEntity serialize an entity into the data stream, record its position
 * against its table id and key, keep the indexes in step and fire after-triggers. When an update
 * moves a record, UpdateChildIndexes repoints the links that end at it. TraverseRelations walks
 * outward from a loaded entity one level at a time, queuing a wrapper for each foreign-key field
 * and property. It resolves each wrapper through ResolveRelation or TryReadReference and assigns
 * the result back to its owner. GetDescendantIds, GetAncestorIds and HasRelations read
 * context.RelatedTypes as a map from a parent table id to its child table ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Indexing;

// ReSharper disable LoopCanBeConvertedToQuery


namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Insert/Update

        private void InsertEntity(FieldDescriptor descriptor, long key)
        {
            // The insert call passes the value type, while UpdateEntity passes the table id as
            // well.
            indexManager.InsertIntoIndexes(descriptor.GetValueType(), descriptor.GetMetadataValue(), key);

            var data = context.Serializer.Serialize(descriptor.GetMetadataValue(), descriptor.GetValueType());
            // The third argument is true here and false in UpdateEntity, which first seeks to the
            // old record; the last argument is true only for TableIndex entities.
            var position = WriteRecord(context.DataStream, data, true, descriptor.GetValueType() == typeof(TableIndex));
            var tableId = context.TypeIds[descriptor.GetValueType()];
            // The storage stream gets a (table id, key, position) entry, so the record can later
            // be found by key through the page index.
            WriteSimpleRecord(storageStream, tableId, key, position);

            descriptor.SetPayload(data);
            descriptor.SetPosition(position);
            descriptor.SetOffset(key);

            // DeleteEntity is called only after the descriptor carries the new payload, position
            // and key.
            DeleteEntity(descriptor);

            // Inside a transaction the position is kept through AddIndexEntry and the indexes are
            // not saved; outside one, the table's indexes are saved at once if dirty.
            if (IsTransactionOpen)
            {
                AddIndexEntry(tableId, key, position);
            }
            else
            {
                indexManager.SaveIfDirty(tableId);
            }
            // Triggers fire last, after the storage entry and the indexes reflect the insert.
            FireTriggers(descriptor.GetValueType(), descriptor.GetMetadataValue(), TriggerAction.AfterInsert);
        }

        private void UpdateEntity(FieldDescriptor descriptor, long key)
        {
            // Unlike InsertEntity, an update checks that the type has a table id and reports the
            // type name and key if it does not.
            if (!context.TypeIds.ContainsKey(descriptor.GetValueType()))
            {
                throw new NinjaDbProException("NinjaDbPro: Unable to locate type '{0}' in key {1}", new object[] { descriptor.GetValueType().Name, key });
            }

            var tableId = context.TypeIds[descriptor.GetValueType()];
            indexManager.UpdateIndexes(tableId, descriptor.GetValueType(), descriptor.GetMetadataValue(), key);
            var pageIndex = GetOrLoadPageIndex(storageStream);
            // A key with no position in the page index cannot be updated, because the rewrite
            // starts at the old position.
            var oldPosition = pageIndex.FindPosition(tableId, key);
            if (!oldPosition.HasValue)
            {
                throw new NinjaDbProException("NinjaDbPro: Unable to locate data to update for {0} with key {1}", new object[] { descriptor.GetValueType().Name, key });
            }

            var data = context.Serializer.Serialize(descriptor.GetMetadataValue(), descriptor.GetValueType());

            context.DataStream.Seek(oldPosition.Value, SeekOrigin.Begin);
            // WriteRecord starts at the old record and returns where the data was actually
            // written; any value other than the old position means the record moved.
            var newPosition = WriteRecord(context.DataStream, data, false, descriptor.GetValueType() == typeof(TableIndex));

            if (newPosition != oldPosition.Value)
            {
                // indexLookups maps table id to (key to position); the inner map is created on
                // first use and the key is then overwritten or added. Example: table 3, key 10
                // moving to 4096 leaves indexLookups[3][10] = 4096.
                if (indexLookups.ContainsKey(tableId))
                {
                    if (indexLookups[tableId].ContainsKey(key))
                    {
                        indexLookups[tableId][key] = newPosition;
                    }
                    else
                    {
                        indexLookups[tableId].Add(key, newPosition);
                    }
                }
                else
                {
                    indexLookups.Add(tableId, new Dictionary<long, long>());
                    indexLookups[tableId].Add(key, newPosition);
                }

                // Links whose first or second end is this record are repointed before the page
                // index itself changes.
                UpdateChildIndexes(tableId, key, newPosition);

                // Inside a transaction, a CharData block found from the old position under
                // BadRecord is coalesced; outside one, the record's length-position slot in
                // storage is overwritten with the new position.
                if (IsTransactionOpen)
                {
                    var block = context.RecordIndex.FindStartingAt(BlockKind.BadRecord, oldPosition.Value);
                    if (block is CharData)
                    {
                        CoalesceFreeSpace(block);
                    }
                }
                else
                {
                    var linkPosition = pageIndex.FindLengthPosition(tableId, key);
                    if (linkPosition.HasValue)
                    {
                        WriteRecordLink(linkPosition.Value, newPosition);
                    }
                }
                // Both branches end with the page index pointing at the moved record.
                pageIndex.SetRecordPosition(tableId, key, newPosition);
            }

            descriptor.SetPayload(data);
            descriptor.SetPosition(newPosition);
            descriptor.SetOffset(key);

            DeleteEntity(descriptor);
            // Unlike InsertEntity, an open transaction adds no index entry here; the indexes are
            // saved only when no transaction is open.
            if (!IsTransactionOpen)
            {
                indexManager.SaveIfDirty(tableId);
            }

            FireTriggers(descriptor.GetValueType(), descriptor.GetMetadataValue(), TriggerAction.AfterUpdate);
        }

        /// <summary>
        /// Overwrites one Int64 at an absolute offset in the storage stream and leaves the stream
        /// just past it.
        /// </summary>
        private void WriteRecordLink(long position, long value)
        {
            storageStream.Seek(position, SeekOrigin.Begin);
            WriteInt64(storageStream, value);
        }

        /// <summary>
        /// A stored link holds two consecutive Int64 positions, the first end followed by the
        /// second end. Example: a link at 200 gets its first end written at 200 and its second end
        /// at 208.
        /// </summary>
        private void WriteLinkOffset(long position, long value, bool isFirst)
        {
            storageStream.Seek(isFirst ? position : position + 8, SeekOrigin.Begin);
            WriteInt64(storageStream, value);
        }

        /// <summary>
        /// Repoints every stored link whose first or second end is this record (its table and key)
        /// to the record's new position.
        /// </summary>
        private void UpdateChildIndexes(int tableId, long key, long newPosition)
        {
            // A table that is neither a parent key nor in any child list has no links to repoint.
            if (!HasRelations(tableId))
            {
                //Not related to any children
                return;
            }

            var pageIndex = GetOrLoadPageIndex(storageStream);

            // A first-end match compares GetParent().GetSlot() with the table id and GetParentKey
            // with the key.
            var firstLinks = pageIndex.GetKeyReferences().Where(em => em.GetParent().GetSlot() == tableId && em.GetParentKey() == key);
            foreach (var link in firstLinks)
            {
                // Outside a transaction the link on disk is rewritten too, while the in-memory end
                // position is updated in every case.
                if (!IsTransactionOpen)
                {
                    WriteLinkOffset(link.GetId(), newPosition, true);
                }
                link.GetParent().SetParentEndPosition(newPosition);
            }

            // A second-end match compares GetParent().GetRowCount() with the table id and
            // GetChildKey with the key; a link with both ends on this record is updated twice,
            // once per end.
            var secondLinks = pageIndex.GetKeyReferences().Where(em => em.GetParent().GetRowCount() == tableId && em.GetChildKey() == key);
            foreach (var link in secondLinks)
            {
                if (!IsTransactionOpen)
                {
                    WriteLinkOffset(link.GetId(), newPosition, false);
                }
                link.GetParent().SetChildEndPosition(newPosition);
            }
        }

        #endregion

        #region Recursion Helpers

        /// <summary>
        /// Turns a related member value into one queued descriptor per element. Each descriptor
        /// carries the relationship, the parent type and the parent object, with the flag set to
        /// true.
        /// </summary>
        private void EnqueueRelatedEntities(Queue<FieldDescriptor> queue, object value, Type valueType, Relationship relationship, Type parentType, object parent)
        {
            if (value == null)
            {
                // A null member queues nothing.
                return;
            }

            if (value is Array)
            {
                var array = (Array) value;
                // Arrays take the runtime element type and are not registered in the schema,
                // unlike list items.
                var elementType = array.GetType().GetElementType();
                foreach (var item in array)
                {
                    var descriptor = new FieldDescriptor();
                    descriptor.SetMetadataValue(item);
                    descriptor.SetValueType(elementType);
                    descriptor.SetRelationship(relationship);
                    descriptor.SetMetadataDeclaringType(parentType);
                    descriptor.SetCachedValue(parent);
                    descriptor.SetFlag(true);
                    queue.Enqueue(descriptor);
                }
            }
            else if (value is IList)
            {
                var list = (IList) value;
                var listType = list.GetType();
                // A generic list takes its first type argument, for example Order for List<Order>,
                // while a non-generic list such as ArrayList falls back to object.
                var itemType = listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);

                RegisterTypeInSchema(itemType);
                foreach (var item in list)
                {
                    var descriptor = new FieldDescriptor();
                    descriptor.SetMetadataValue(item);
                    descriptor.SetValueType(itemType);
                    descriptor.SetRelationship(relationship);
                    descriptor.SetMetadataDeclaringType(parentType);
                    descriptor.SetCachedValue(parent);
                    descriptor.SetFlag(true);
                    queue.Enqueue(descriptor);
                }
            }
            else
            {
                var descriptor = new FieldDescriptor();
                descriptor.SetMetadataValue(value);
                // A single value keeps the declared valueType passed in, not its runtime type.
                descriptor.SetValueType(valueType);
                descriptor.SetRelationship(relationship);
                descriptor.SetMetadataDeclaringType(parentType);
                descriptor.SetCachedValue(parent);
                descriptor.SetFlag(true);
                queue.Enqueue(descriptor);
            }
        }

        /// <summary>
        /// True when the type is IList&lt;&gt; itself or implements any closed IList&lt;&gt;.
        /// Example: List&lt;int&gt; matches through its interfaces, while ArrayList does not match.
        /// </summary>
        private static bool IsListType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return true;
            }

            var interfaces = type.GetInterfaces();

            for (var i = 0; i < interfaces.Length; i++)
            {
                var candidate = interfaces[i];
                if (candidate.IsGenericType && candidate.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        ///     Enumerates out the children of a parent.
        /// </summary>
        private IEnumerable<int> GetDescendantIds(int tableId)
        {
            // Walks RelatedTypes level by level from tableId. A child is added to the result each
            // time it is reached through a parent, so with 1->{2,3} and 2->{3} the result is 2, 3,
            // 3; visited only stops a table from being queued again.
            var result = new List<int>();

            var pending = new Queue<int>(); //used to iterate through tables
            pending.Enqueue(tableId); //now seed the starting point
            // The start id is marked visited, so it reaches the result only if a cycle leads back
            // to it.
            var visited = new HashSet<int> { tableId };

            while (pending.Count > 0)
            {
                var current = pending.Dequeue();

                if (context.RelatedTypes.ContainsKey(current))
                {
                    foreach (var childId in context.RelatedTypes[current])
                    {
                        result.Add(childId);
                        if (visited.Add(childId))
                        {
                            pending.Enqueue(childId);
                        }
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Walks the child map upward collecting every ancestor.
        /// </summary>
        private IEnumerable<int> GetAncestorIds(int tableId)
        {
            // Has the same duplicate behavior as GetDescendantIds, but each dequeued table scans
            // every RelatedTypes entry for parents that list it.
            var result = new List<int>();

            var pending = new Queue<int>(); //used to iterate through tables
            pending.Enqueue(tableId); //now seed the starting point
            var visited = new HashSet<int> { tableId };

            while (pending.Count > 0)
            {
                var current = pending.Dequeue();
                foreach (var relation in context.RelatedTypes)
                {
                    if (relation.Value.Contains(current))
                    {
                        result.Add(relation.Key);
                        if (visited.Add(relation.Key))
                        {
                            pending.Enqueue(relation.Key);
                        }
                    }
                }
            }

            return result;
        }

        private bool HasRelations(int tableId)
        {
            // True when the table is a parent key or appears in any child list.
            return context.RelatedTypes.ContainsKey(tableId) || context.RelatedTypes.Values.Any(children => children.Contains(tableId));
        }

        /// <summary>
        /// Starts from a root wrapper with no relationship, so its members are always queued.
        /// Related nodes are resolved by position among same-typed members and then assigned to
        /// their owner; a node that fails to resolve is dropped without queuing its own members or
        /// joining the done list.
        /// </summary>
        private void TraverseRelations(object entity, Type entityType, long key)
        {
            if (entity == null)
            {
                return;
            }

            var queue = new Queue<IFieldWrapper>();
            var done = new List<IFieldWrapper>(); //done list;

            var root = new IFieldWrapper();
            root.SetInstance(entity);
            root.SetValueType(entityType);
            root.SetOffset(key);
            queue.Enqueue(root);

            //Keys are unique object references
            //Values are a dictionary with Key=>Type/Value=>Iteration
            var childIterations = new Dictionary<object, Dictionary<Type, int>>();
            // Parent and child members keep separate counters per owner and member type. The first
            // occurrence gets 0 and later ones add 1, so two Address child members on one owner
            // read records 0 and 1.
            var parentIterations = new Dictionary<object, Dictionary<Type, int>>();

            while (queue.Count > 0)
            {
                var node = queue.Dequeue();

                if (node.GetRelationship().HasValue)
                {
                    if (node.GetRelationship().Value == Relationship.Parent)
                    {
                        var owner = node.GetOwner();
                        var memberType = node.GetValueType();

                        if (!parentIterations.ContainsKey(owner))
                        {
                            parentIterations.Add(owner, new Dictionary<Type, int> { { memberType, 0 } });
                        }
                        else if (!parentIterations[owner].ContainsKey(memberType))
                        {
                            parentIterations[owner].Add(memberType, 0);
                        }
                        else
                        {
                            parentIterations[owner][memberType] = parentIterations[owner][memberType] + 1;
                        }

                        // TryReadReference gets the counter; a false result drops the node.
                        if (!TryReadReference(node, parentIterations[owner][memberType]))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        var owner = node.GetOwner();
                        var memberType = node.GetValueType();

                        if (!childIterations.ContainsKey(owner))
                        {
                            childIterations.Add(owner, new Dictionary<Type, int> { { memberType, 0 } });
                        }
                        else if (!childIterations[owner].ContainsKey(memberType))
                        {
                            childIterations[owner].Add(memberType, 0);
                        }
                        else
                        {
                            childIterations[owner][memberType] = childIterations[owner][memberType] + 1;
                        }

                        // ResolveRelation also returns false for arrays and lists after assigning
                        // them itself, so the generic assignment below is skipped and their items
                        // are queued separately.
                        if (!ResolveRelation(queue, node, childIterations[owner][memberType]))
                        {
                            continue;
                        }
                    }

                    // A field takes precedence over a property; the root wrapper has neither.
                    if (node.GetField() != null)
                    {
                        node.GetField().SetValue(node.GetOwner(), node.GetInstance());
                    }
                    else if (node.GetProperty() != null)
                    {
                        node.GetProperty().SetValue(node.GetOwner(), node.GetInstance(), null);
                    }
                }

                // Fields are queued before properties, and the node then joins done so later
                // members of the same type can reuse its instance.
                EnqueueFieldNodes(queue, node, done);
                EnqueuePropertyNodes(queue, node, done);
                done.Add(node);
            }
        }

        /// <summary>
        ///     This adds properties
        /// </summary>
        private void EnqueuePropertyNodes(Queue<IFieldWrapper> queue, IFieldWrapper node, IEnumerable<IFieldWrapper> done)
        {
            // For a root or child node, a parent-typed property reuses the first done instance of
            // the same type. For a child node, a child-typed property whose type equals the node's
            // parent type also reuses one. Matching is by type only; every other property is
            // queued with the node as owner and its offset as parent offset.
            foreach (var property in GetForeignKeyProperties(node.GetValueType()))
            {
                var relationship = node.GetRelationship();

                if (((!relationship.HasValue || relationship == Relationship.Child) && property.Value == Relationship.Parent) ||
                    (relationship == Relationship.Child && property.Value == Relationship.Child && node.GetParentType() == property.Key.PropertyType))
                {
                    var existing = done.FirstOrDefault(wrapper => wrapper.GetValueType() == property.Key.PropertyType);

                    if (existing != null)
                    {
                        property.Key.SetValue(node.GetInstance(), existing.GetInstance(), null);
                        continue;
                    }
                }

                var child = new IFieldWrapper();
                child.SetValueType(property.Key.PropertyType);
                child.SetRelationship(property.Value);
                child.SetParentType(node.GetValueType());
                child.SetOwner(node.GetInstance());
                child.SetParentOffset(node.GetOffset());
                child.SetProperty(property.Key);
                queue.Enqueue(child);
            }
        }

        /// <summary>
        ///     This uses the done list to associate fields to already created objects. The reference type object references are
        ///     now different after deserialization -
        ///     we cannot use simple reference comparison.
        /// </summary>
        private void EnqueueFieldNodes(Queue<IFieldWrapper> queue, IFieldWrapper node, IEnumerable<IFieldWrapper> done)
        {
            // Reuse is narrower than for properties: only parent-typed fields on the root node
            // look in done, and every other field is queued as a new node.
            foreach (var field in GetForeignKeyFields(node.GetValueType()))
            {
                if (!node.GetRelationship().HasValue && field.Value == Relationship.Parent)
                {
                    var existing = done.FirstOrDefault(wrapper => wrapper.GetValueType() == field.Key.FieldType);
                    if (existing != null)
                    {
                        field.Key.SetValue(node.GetInstance(), existing.GetInstance());
                        continue;
                    }
                }

                var child = new IFieldWrapper();
                child.SetValueType(field.Key.FieldType);
                child.SetRelationship(field.Value);
                child.SetParentType(node.GetValueType());
                child.SetOwner(node.GetInstance());
                child.SetParentOffset(node.GetOffset());
                child.SetField(field.Key);
                queue.Enqueue(child);
            }
        }

        private bool ResolveRelation(Queue<IFieldWrapper> queue, IFieldWrapper node, int iteration)
        {
            // The element type is what gets a table id. Example: a List<Order> member looks up
            // Order, and an Order[] member does the same.
            Type elementType = node.GetValueType();
            if (node.GetValueType().IsArray)
            {
                elementType = node.GetValueType().GetElementType();
            }
            else if (IsListType(node.GetValueType()))
            {
                elementType = node.GetValueType().IsGenericType ? node.GetValueType().GetGenericArguments()[0] : typeof(object);
            }


            if (!context.TypeIds.ContainsKey(elementType))
            {
                // Element types without a table id are left unresolved.
                return false;
            }

            // Records are found by the parent's table id, the element's table id and the parent's
            // offset. The parent type's id is looked up without a ContainsKey check.
            var records = FindBlocks(context.TypeIds[node.GetParentType()], context.TypeIds[elementType], node.GetParentOffset());
            if (node.GetValueType().IsArray)
            {
                LoadArrayValues(queue, node, elementType, records);
                // Arrays and lists are assigned inside their helpers, so false here only stops the
                // caller from assigning again.
                return false;
            }
            if (IsListType(node.GetValueType()))
            {
                MaterializeList(queue, node, elementType, records);
                return false;
            }

            // With no stored record for this member a single member is left as it was.
            if (records.Count <= iteration)
                return false;

            // The iteration counter indexes records directly, so repeated same-typed members bind
            // to successive records.
            var value = ReadRecord(records[iteration].GetTimestamp(), elementType, records[iteration].GetSize());
            // ReadRecord takes the record's GetTimestamp and GetSize values, and the node's
            // offset, which its own children use as their parent offset, comes from GetSize.
            node.SetInstance(value);
            node.SetOffset(records[iteration].GetSize());

            return true;
        }

        /// <summary>
        /// Builds a List&lt;T&gt; (or the member's own list type where it cannot hold one) of every
        /// matching record, assigns it to the owning member, and queues each item so its own
        /// relations are loaded too.
        /// </summary>
        private void MaterializeList(Queue<IFieldWrapper> queue, IFieldWrapper node, Type elementType, List<PageHeader> records)
        {
            // List<T> is used when the member can hold one, such as an IList<T> member. Otherwise
            // the member's own type is created, which needs a parameterless constructor and an
            // IList implementation, or Activator or the cast throws.
            var genericList = typeof(List<>);
            var listType = genericList.MakeGenericType(elementType);
            if (!node.GetValueType().IsAssignableFrom(listType))
                listType = node.GetValueType();
            var list = (IList) Activator.CreateInstance(listType);

            // With no matching records an empty list is still created and assigned.
            foreach (var record in records)
            {
                var item = ReadRecord(record.GetTimestamp(), elementType, record.GetSize());
                list.Add(item);
                var child = new IFieldWrapper();
                child.SetInstance(item);
                child.SetValueType(elementType);
                // Each item's key comes from its primary key property converted to Int64, and
                // Convert.ToInt64 yields 0 for null. Item wrappers have no relationship, so they
                // are walked like the root.
                child.SetOffset(Convert.ToInt64(GetPrimaryKeyProperty(elementType).GetValue(item, null)));
                queue.Enqueue(child);
            }

            if (node.GetField() != null)
            {
                node.GetField().SetValue(node.GetOwner(), list);
            }
            else if (node.GetProperty() != null)
            {
                node.GetProperty().SetValue(node.GetOwner(), list, null);
            }
        }

        #endregion
    }
}

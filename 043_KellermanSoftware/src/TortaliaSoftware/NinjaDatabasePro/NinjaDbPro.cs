/*
 * Writes entities to the data and storage streams and loads related objects back through table
 * relations. InsertRecord and UpdateRecord each update indexes, serialize the entity, save the
 * bytes to the data stream, record the table/key/offset entry, and cache the serialized record.
 * Each then either defers to an open transaction or saves dirty indexes, and finally fires
 * after-triggers. When an update moves a record, the offset cache, relation links and stored
 * offset are all repointed. Loading walks an object graph breadth-first through a queue of
 * RelationNode items, resolving each foreign-key field or property and assigning the result back
 * onto its owner. Parent and child tables come from the childTables map.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using App.Indexing;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Caches the record's serialized bytes under a key built from its entity type and record
        /// key, so callers must set Data and Key first, as InsertRecord and UpdateRecord do.
        /// </summary>
        private void WriteRecordHeader(RecordSource record)
        {
            string key = GetRecordKey(record.EntityType(), record.Key());

            storage.Save(key, new CacheRecord(record.Data()));
        }

        private void InsertRecord(TableDefinition record, long key)
        {
            // Indexes are updated with the new key before any bytes are written to the data
            // stream.
            indexManager.InsertIntoIndexes(record.EntityType(), record.Entity(), key);

            Array data = serializer.Serialize(record.Entity(), record.EntityType());

            // Inserts pass true where UpdateRecord passes false; the last argument is true only
            // when the entity type is TableIndex.
            long offset = SaveRecord(dataStream, (byte[])data, true, record.EntityType() == typeof(TableIndex));

            int tableId = tableIds[record.EntityType()];

            // Links table id and key to the data offset just written, so the record can be found
            // by key later.
            WriteIndexEntry(storageStream, tableId, key, offset);

            // The record is filled with the final bytes, offset and key before WriteRecordHeader
            // reads them.
            record.Data((byte[])data);
            record.Offset(offset);
            record.Key(key);

            WriteRecordHeader(record);

            // Inside a transaction the insert is tracked for later handling and index saving is
            // left until then; otherwise dirty indexes for the table are saved at once.
            if (IsTransactionOpen)
            {
                TrackInsertedRecord(tableId, key, offset);
            }
            else
            {
                indexManager.SaveIfDirty(tableId);
            }

            FireTriggers(record.EntityType(), record.Entity(), TriggerAction.AfterInsert);
        }

        private void UpdateRecord(TableDefinition record, long key)
        {
            // An unregistered entity type is rejected before any index or stream is touched.
            if (!tableIds.ContainsKey(record.EntityType()))
            {
                throw new NinjaDbProException(EntryInfo.DecodeName(9, null, 1, 325549621), new object[] { record.EntityType().Name, key });
            }

            int tableId = tableIds[record.EntityType()];

            indexManager.UpdateIndexes(tableId, record.EntityType(), record.Entity(), key);

            IStorageReader reader = GetStorageReader(storageStream);

            // An update needs an existing stored offset for this table and key; a key that was
            // never inserted throws.
            long? oldOffset = reader.GetOffset(tableId, key);

            if (!oldOffset.HasValue)
            {
                throw new NinjaDbProException(EntryInfo.DecodeName(19, null, 1, 325549621), new object[] { record.EntityType().Name, key });
            }

            Array data = serializer.Serialize(record.Entity(), record.EntityType());

            // The data stream is positioned at the old record so SaveRecord can write in place;
            // the offset it returns tells whether the record stayed there or moved.
            dataStream.Seek(oldOffset.Value, System.IO.SeekOrigin.Begin);

            long newOffset = SaveRecord(dataStream, (byte[])data, false, record.EntityType() == typeof(TableIndex));


            // All repointing below runs only when the record moved, e.g. from offset 100 to 500.
            if (newOffset != oldOffset.Value)
            {
                // offsetCache maps table id to key to offset; after a move of table 3, key 42 to
                // offset 500, offsetCache[3][42] is 500 whether or not the inner map or entry
                // already existed.
                if (offsetCache.ContainsKey(tableId))
                {
                    if (offsetCache[tableId].ContainsKey(key))
                    {
                        offsetCache[tableId][key] = newOffset;
                    }
                    else
                    {
                        offsetCache[tableId].Add(key, newOffset);
                    }

                }
                else
                {
                    offsetCache.Add(tableId, new Dictionary<long, long>());
                    offsetCache[tableId].Add(key, newOffset);
                }

                // Relation links pointing at this record must follow it to the new offset.
                RelinkChildren(tableId, key, newOffset);

                // Inside a transaction the page segment found at the old data offset is released;
                // outside one, the on-disk link slot for this key is overwritten with the new
                // offset.
                if (IsTransactionOpen)
                {
                    CacheSegment segment = (CacheSegment)context.pageReader.Find(BlockKind.Data, oldOffset.Value);

                    if (segment != null)
                    {
                        ReleaseSegment(segment);
                    }
                }
                else
                {
                    long? linkOffset = reader.GetLinkOffset(tableId, key);

                    if (linkOffset.HasValue)
                    {
                        WriteOffset(linkOffset.Value, newOffset);
                    }
                }

                // The reader's table/key entry now points at the new offset, matching the cache
                // and links updated above.
                reader.SetOffset(tableId, key, newOffset);
            }

            record.Data((byte[])data);
            record.Offset(newOffset);
            record.Key(key);

            WriteRecordHeader(record);

            if (!IsTransactionOpen)
            {
                indexManager.SaveIfDirty(tableId);
            }

            FireTriggers(record.EntityType(), record.Entity(), TriggerAction.AfterUpdate);
        }

        /// <summary>
        /// Overwrites the value at an absolute position in the storage stream, leaving the stream
        /// positioned after it.
        /// </summary>
        private void WriteOffset(long position, long offset)
        {
            storageStream.Seek(position, System.IO.SeekOrigin.Begin);
            WriteInt64(storageStream, offset);
        }

        /// <summary>
        /// A link holds two offset slots: the first at position and the second 8 bytes later, so
        /// position 200 writes to 200 or 208.
        /// </summary>
        private void WriteLink(long position, long offset, bool isFirst)
        {
            storageStream.Seek(isFirst ? position : position + 8, System.IO.SeekOrigin.Begin);
            WriteInt64(storageStream, offset);
        }

        /// <summary>
        /// Repoints relation links after a record moves. Links whose first end is this record (table
        /// and key) get the new offset in their first slot; links whose second end is this record
        /// get it in their second slot.
        /// </summary>
        private void RelinkChildren(int tableId, long key, long offset)
        {
            // Tables that are neither a parent nor a child in childTables have no links to
            // repoint.
            if (!HasRelations(tableId)) return;

            IStorageReader reader = GetStorageReader(storageStream);
            var filter = new TableRelationFilter { Page = tableId, Key = key };

            foreach (RecordNode node in reader.GetNodes().Where(filter.Matches))
            {
                // On-disk links are written only outside a transaction, but the in-memory entry is
                // updated in both cases.
                if (!IsTransactionOpen)
                {
                    WriteLink(node.LinkPosition(), offset, true);
                }

                node.Entry().SetFirstOffset(offset);

            }

            foreach (RecordNode node in reader.GetNodes().Where(filter.MatchesRef))
            {
                if (!IsTransactionOpen)
                {
                    WriteLink(node.LinkPosition(), offset, false);
                }

                node.Entry().SetSecondOffset(offset);
            }
        }

        /// <summary>
        /// Wraps a related value as TableDefinition nodes marked as related and carrying the parent
        /// type and key: one node per element for arrays and lists, one node otherwise. A null
        /// value enqueues nothing.
        /// </summary>
        private void EnqueueRelated(Queue<TableDefinition> queue, object value, Type valueType, Relationship relationship, Type parentType, object parentKey)
        {
            if (value == null) return;

            if (value is Array)
            {
                Array array = (Array)value;
                // Array elements take the array's runtime element type, not the declared
                // valueType.
                Type elementType = array.GetType().GetElementType();

                foreach (var item in array)
                {
                    var node = new TableDefinition();
                    node.Entity(item);
                    node.EntityType(elementType);
                    node.RelationKind(relationship);
                    node.ParentType(parentType);
                    node.ParentKey(parentKey);
                    node.IsRelated(true);
                    queue.Enqueue(node);
                }
            }
            else if (value is IList)
            {
                IList list = (IList)value;
                Type listType = list.GetType();
                // Items of a non-generic list are typed as object.
                Type itemType = listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);

                RegisterTypeId(itemType);

                foreach (var item in list)
                {
                    var node = new TableDefinition();
                    node.Entity(item);
                    node.EntityType(itemType);
                    node.RelationKind(relationship);
                    node.ParentType(parentType);
                    node.ParentKey(parentKey);
                    node.IsRelated(true);
                    queue.Enqueue(node);
                }
            }
            else
            {
                var node = new TableDefinition();
                node.Entity(value);
                node.EntityType(valueType);
                node.RelationKind(relationship);
                node.ParentType(parentType);
                node.ParentKey(parentKey);
                node.IsRelated(true);
                queue.Enqueue(node);
            }
        }

        /// <summary>
        /// True for IList&lt;T&gt; itself or any type implementing a closed IList&lt;T&gt;, e.g.
        /// List&lt;int&gt; and int[], but not a non-generic ArrayList.
        /// </summary>
        private static bool IsListType(Type type)
        {
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
            {
                return true;
            }

            var interfaces = type.GetInterfaces();

            for (int i = 0; i < interfaces.Length; i++)
            {
                MemberInfo member = interfaces[i];
                // GetInterfaces returns Type instances, so this cast does not yield null.
                var interfaceType = member as Type;

                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Breadth-first walk down childTables; with {1:[2,3], 2:[4]}, table 1 yields 2, 3, 4. A
        /// table reachable through two parents appears once per path.
        /// </summary>
        private IEnumerable<int> GetDescendantTables(int tableId)
        {
            var result = new List<int>();
            var pending = new Queue<int>();
            pending.Enqueue(tableId);

            while (pending.Count > 0)
            {
                int current = pending.Dequeue();

                if (childTables.ContainsKey(current))
                {
                    foreach (int child in childTables[current])
                    {
                        result.Add(child);
                        pending.Enqueue(child);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Breadth-first walk up, scanning every childTables entry for one listing the current
        /// table; with {1:[2,3], 2:[4]}, table 4 yields 2 then 1.
        /// </summary>
        private IEnumerable<int> GetAncestorTables(int tableId)
        {
            var result = new List<int>();
            var pending = new Queue<int>();
            pending.Enqueue(tableId);

            while (pending.Count > 0)
            {
                int current = pending.Dequeue();

                foreach (var entry in childTables)
                {
                    if (entry.Value.Contains(current))
                    {
                        result.Add(entry.Key);
                        pending.Enqueue(entry.Key);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// True when the table has children or is listed as some table's child.
        /// </summary>
        private bool HasRelations(int tableId)
        {
            return childTables.ContainsKey(tableId) || childTables.Values.Any(children => children.Contains(tableId));
        }

        /// <summary>
        /// Loads the relations of an object graph rooted at value: each dequeued node is resolved,
        /// assigned onto its owner, expanded into its own foreign-key members, and recorded as
        /// processed.
        /// </summary>
        private void CollectRelatedObjects(object value, Type type, long key)
        {
            if (value == null) return;

            var pending = new Queue<RelationNode>();
            var processed = new List<RelationNode>();

            var start = new RelationNode();
            start.Value(value);
            start.TargetType(type);
            start.Key(key);
            pending.Enqueue(start);

            // Counters per owner and target type pick which matching record a member receives: the
            // first member of a type gets index 0 and each later one of the same type on the same
            // owner gets the next index, so two Child members of one type read records[0] and
            // records[1].
            var relatedCounts = new Dictionary<object, Dictionary<Type, int>>();
            var referenceCounts = new Dictionary<object, Dictionary<Type, int>>();

            while (pending.Count > 0)
            {
                RelationNode relation = pending.Dequeue();

                // The start node and list item nodes have no relation kind, so they are only
                // expanded, not resolved.
                if (relation.RelationKind().HasValue)
                {
                    if (relation.RelationKind().Value == Relationship.None)
                    {
                        object owner = relation.Owner();
                        Type targetType = relation.TargetType();

                        if (!referenceCounts.ContainsKey(owner))
                        {
                            referenceCounts.Add(owner, new Dictionary<Type, int>() { { targetType, 0 } });
                        }
                        else
                        {
                            if (!referenceCounts[owner].ContainsKey(targetType))
                            {
                                referenceCounts[owner].Add(targetType, 0);
                            }
                            else
                            {
                                referenceCounts[owner][targetType]++;
                            }
                        }

                        // A node whose resolution fails is dropped here: it is not assigned,
                        // expanded or added to processed.
                        if (!ResolveReference(relation, referenceCounts[owner][targetType])) continue;
                    }
                    else
                    {
                        object owner = relation.Owner();
                        Type targetType = relation.TargetType();

                        if (!relatedCounts.ContainsKey(owner))
                        {
                            relatedCounts.Add(owner, new Dictionary<Type, int>() { { targetType, 0 } });
                        }
                        else
                        {
                            if (!relatedCounts[owner].ContainsKey(targetType))
                            {
                                relatedCounts[owner].Add(targetType, 0);
                            }
                            else
                            {
                                relatedCounts[owner][targetType]++;
                            }
                        }

                        if (!ResolveRelation(pending, relation, relatedCounts[owner][targetType])) continue;
                    }

                    // Writes the resolved value into the owner through whichever member the node
                    // came from.
                    if (relation.Field() != null)
                    {
                        relation.Field().SetValue(relation.Owner(), relation.Value());
                    }
                    else if (relation.Property() != null)
                    {
                        relation.Property().SetValue(relation.Owner(), relation.Value(), null);
                    }
                }

                // The processed list lets back-references reuse an already loaded object instead
                // of loading it again.
                EnqueueFieldRelations(pending, relation, processed);
                EnqueuePropertyRelations(pending, relation, processed);

                processed.Add(relation);
            }
        }

        /// <summary>
        /// Enqueues a node for each foreign-key property of the node's type, except when an already
        /// processed object of the property's type can be assigned directly.
        /// </summary>
        private void EnqueuePropertyRelations(Queue<RelationNode> queue, RelationNode relation, IEnumerable<RelationNode> processed)
        {
            foreach (var pair in GetForeignKeyProperties(relation.TargetType()))
            {
                Relationship? kind = relation.RelationKind();
                bool isChild = kind == Relationship.Child;

                // Reuse applies to None-kind properties of a root or Child node, and to Child-kind
                // properties of a Child node whose type is the owner's type, so a child can point
                // back at its parent.
                if (((!kind.HasValue || isChild) && pair.Value == Relationship.None)
                    || (isChild && pair.Value == Relationship.Child && relation.OwnerType() == pair.Key.PropertyType))
                {
                    // Takes the first processed node whose target type matches, which is the
                    // earliest loaded object of that type.
                    var match = processed.FirstOrDefault(n => n.TargetType() == pair.Key.PropertyType);

                    if (match != null)
                    {
                        pair.Key.SetValue(relation.Value(), match.Value(), null);
                        continue;
                    }
                }

                var node = new RelationNode();
                node.TargetType(pair.Key.PropertyType);
                node.RelationKind(pair.Value);
                node.OwnerType(relation.TargetType());
                node.Owner(relation.Value());
                node.OwnerKey(relation.Key());
                node.Property(pair.Key);
                queue.Enqueue(node);
            }
        }

        /// <summary>
        /// Same as EnqueuePropertyRelations for fields, but reuse applies only to None-kind fields
        /// of a node without a relation kind.
        /// </summary>
        private void EnqueueFieldRelations(Queue<RelationNode> queue, RelationNode relation, IEnumerable<RelationNode> processed)
        {
            foreach (var pair in GetForeignKeyFields(relation.TargetType()))
            {
                if (!relation.RelationKind().HasValue && pair.Value == Relationship.None)
                {
                    var match = processed.FirstOrDefault(n => n.TargetType() == pair.Key.FieldType);

                    if (match != null)
                    {
                        pair.Key.SetValue(relation.Value(), match.Value());
                        continue;
                    }
                }

                var node = new RelationNode();
                node.TargetType(pair.Key.FieldType);
                node.RelationKind(pair.Value);
                node.OwnerType(relation.TargetType());
                node.Owner(relation.Value());
                node.OwnerKey(relation.Key());
                node.Field(pair.Key);
                queue.Enqueue(node);
            }
        }

        /// <summary>
        /// Returns true only when a single related object was loaded into the node; arrays and
        /// lists are assigned directly and return false so the caller does not assign them again.
        /// </summary>
        private bool ResolveRelation(Queue<RelationNode> queue, RelationNode relation, int index)
        {
            Type elementType = relation.TargetType();

            if (relation.TargetType().IsArray)
            {
                elementType = relation.TargetType().GetElementType();
            }
            else if (IsListType(relation.TargetType()))
            {
                elementType = relation.TargetType().IsGenericType ? relation.TargetType().GetGenericArguments()[0] : typeof(object);
            }

            // Element types that are not registered tables are skipped.
            if (!tableIds.ContainsKey(elementType))
            {
                return false;
            }

            int ownerTableId = tableIds[relation.OwnerType()];
            int elementTableId = tableIds[elementType];
            // Fetches the element table's records related to the owner's table and key.
            List<FileHeader> records = GetRelatedRecords(ownerTableId, elementTableId, relation.OwnerKey());

            if (relation.TargetType().IsArray)
            {
                AssignArrayValue(queue, relation, elementType, records);
                return false;
            }
            else if (IsListType(relation.TargetType()))
            {
                AssignListValue(queue, relation, elementType, records);
                return false;
            }
            else
            {
                // A member whose index exceeds the available records stays unassigned.
                if (records.Count <= index) return false;

                object value = LoadObject(records[index].Checkpoint(), elementType, records[index].Length());

                relation.Value(value);
                // The node's key is set from the same Length value passed to LoadObject, and it
                // becomes OwnerKey for this object's own relations.
                relation.Key(records[index].Length());
            }

            return true;
        }

        /// <summary>
        /// Builds a List of the item type from the related records and sets it on the owner; with
        /// no records an empty list is assigned.
        /// </summary>
        private void AssignListValue(Queue<RelationNode> queue, RelationNode relation, Type itemType, List<FileHeader> records)
        {
            Type listDefinition = typeof(List<>);
            Type listType = listDefinition.MakeGenericType(new Type[] { itemType });
            var list = (IList)Activator.CreateInstance(listType);

            foreach (FileHeader record in records)
            {
                var item = LoadObject(record.Checkpoint(), itemType, record.Length());
                list.Add(item);

                var node = new RelationNode();
                node.Value(item);
                node.TargetType(itemType);
                // Each item is enqueued without a relation kind, keyed by its primary key
                // converted to Int64, so its own relations are loaded later.
                node.Key(Convert.ToInt64(GetPrimaryKeyProperty(itemType).GetValue(item, null)));
                queue.Enqueue(node);
            }

            if (relation.Field() != null)
            {
                relation.Field().SetValue(relation.Owner(), list);
            }
            else if (relation.Property() != null)
            {
                relation.Property().SetValue(relation.Owner(), list, null);
            }
        }
    }
}

/*
 * Writes entity records to the storage stream, keeps on-disk pointer links between related rows
 * current, and rebuilds parent and child object graphs when reading. On insert or update, a
 * record's indexes are updated and its value is serialized and written through session.Writer. Its
 * location is then stored in the metadata section, and the bytes are cached under a key built from
 * type and id. Triggers fire last. When a transaction is open, pointer changes go to transaction
 * structures instead of saving indexes or patching links on disk. Loading walks a queue of
 * ColumnMetadata entries breadth-first: each entry resolves one member, is assigned to its owner,
 * and then queues its own foreign-key members.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Light weight local database engine for C#.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Updates, Inserts, and Deletes

        /// <summary>
        /// Puts the serialized data of the record into the cache
        /// </summary>
        private void UpdateIndex(IVersionedPayload payload)
        {
            // The key is derived from the record's type and version, so SetVersion must have run
            // before this is called; InsertRecord and UpdateRecord both set the version first.
            IComparable key = GetCacheKey(payload.GetDataType(), payload.GetVersion());
            // The entry wraps the serialized bytes, not the live object, so a later change to the
            // object does not alter the cached copy until the record is written again.
            var entry = new CacheEntry(payload.GetData());
            session.Cache.Put(key as string, entry);
        }

        /// <summary>
        /// Writes the specified record to disk.
        /// </summary>
        private void InsertRecord(ColumnMetadata2 record, long id)
        {
            // Indexes are updated before the data is serialized or written, so they already hold
            // the new id when the record reaches disk.
            indexStore.InsertIntoIndexes(record.GetDataType(), record.Value(), id);

            ///Must serialize the entire structure to figure out size on disk
            byte[] dataSerailized = session.Serializer.Serialize(record.Value(), record.GetDataType()) as byte[];

            ///Write the data to disk
            long diskLocationData = WriteRecord(session.Writer, dataSerailized,
                                                true, record.GetDataType() == typeof (TableIndex));
            // Each registered type maps to the offset of its metadata section; that offset
            // identifies the table in the pointer, index and partition structures below.
            int metaInfoOffSet = tableIds[record.GetDataType()];

            //Insert the new pointer value into the meta data section
            UpdatePointer(storageStream, metaInfoOffSet, id, diskLocationData);

            ///Copy the data into the record
            record.SetData(dataSerailized);
            // Data, pointer and version are set on the record before UpdateIndex, which reads them
            // to build the cache key and entry.
            record.SetPointer(diskLocationData);
            // For an insert the version is simply the record id.
            record.SetVersion(id);

            //Cache the serialized data
            UpdateIndex(record);

            // Add data into the pointer dictionary 
            if (IsTransactionOpen)
                UpdateTransactionPointerDictionary(metaInfoOffSet, id, diskLocationData);
            else
                indexStore.SaveIfDirty(metaInfoOffSet);

            //Fire any triggers
            FireWriteTriggers(record.GetDataType(), record.Value(), TriggerAction.AfterInsert);
        }

        /// <summary>
        /// Updates the specified record on disk.
        /// </summary>
        private void UpdateRecord(ColumnMetadata2 record, long id)
        {
            // UpdateRecord needs the type's metadata offset, so an unregistered type fails here
            // with EntityInformationNotLoaded before anything is written.
            if (!tableIds.ContainsKey(record.GetDataType()))
                throw new NinjaDbProException(NinjaProDatabase.EntityInformationNotLoaded, record.GetDataType().Name, id);

            int metaInfoOffSet = tableIds[record.GetDataType()];
            // Indexes are updated for the new value before its stored location is looked up.
            indexStore.UpdateIndexes(metaInfoOffSet, record.GetDataType(), record.Value(), id);
            var lastModified = GetLastModified(storageStream);

            // The current disk location of this id in this table; no value means the id was never
            // inserted, and IdNotFound is thrown.
            long? currentLocation = lastModified.GetValue(metaInfoOffSet, id);
            if (!currentLocation.HasValue)
                throw new NinjaDbProException(NinjaProDatabase.IdNotFound, record.GetDataType().Name, id);

            byte[] dataSerailized = session.Serializer.Serialize(record.Value(), record.GetDataType()) as byte[];

            // The writer is positioned at the old location, so WriteRecord can overwrite in place;
            // the false argument differs from the insert call.
            session.Writer.Seek(currentLocation.Value, SeekOrigin.Begin);
            long diskLocationData = WriteRecord(session.Writer, dataSerailized,
                                                false, record.GetDataType() == typeof (TableIndex));

            // A returned location that differs from the old one means the record now lives
            // elsewhere, so every structure holding the old location must be redirected. When the
            // location is unchanged, this whole block is skipped.
            if (diskLocationData != currentLocation.Value)
            {
                // partitionOffsets is a two-level map, table offset to id to location; the
                // branches either overwrite an existing id, add the id to an existing table, or
                // create the table's map first.
                if (partitionOffsets.ContainsKey(metaInfoOffSet))
                {
                    if (partitionOffsets[metaInfoOffSet].ContainsKey(id))
                        partitionOffsets[metaInfoOffSet][id] = diskLocationData;
                    else
                        partitionOffsets[metaInfoOffSet].Add(id, diskLocationData);
                }
                else
                {
                    partitionOffsets.Add(metaInfoOffSet, new Dictionary<long, long>());
                    partitionOffsets[metaInfoOffSet].Add(id, diskLocationData);
                }

                // Rows of related tables that link to this record get their next or previous
                // pointers changed to the new location.
                UpdateRelatedLinks(metaInfoOffSet, id, diskLocationData);

                if (IsTransactionOpen)
                {
                    // Inside a transaction the disk chain is not patched; the least recent
                    // LastPointer entry for the old location is looked up in the transaction
                    // stream, and only an IndexEntry result is linked.
                    object previousPointer = session.TransactionStream.FindLeastRecent(BlockKind.LastPointer, currentLocation.Value);

                    ///Link the prior transaction in the chain if it exists
                    if (previousPointer is Caching.IndexEntry)
                        UpdateTransactionRow(previousPointer as Caching.IndexEntry);
                }
                else
                {
                    ///Update the last pointer in the chain if it exists
                    long? lastPointer = lastModified.GetTimestamp(metaInfoOffSet, id);

                    // Outside a transaction the timestamp value is a storage-stream position
                    // holding the previous pointer in the chain; the new location is written
                    // there, and nothing is written when there is no such pointer.
                    if (lastPointer.HasValue)
                        WriteLinkAt(lastPointer.Value, diskLocationData);
                }

                // The stored location is updated only after the links are rewritten.
                lastModified.SetValue(metaInfoOffSet, id, diskLocationData);
            }

            // As in InsertRecord, these setters must precede UpdateIndex, which reads data and
            // version from the record.
            record.SetData(dataSerailized);
            record.SetPointer(diskLocationData);
            record.SetVersion(id);

            //Cache the serialized data
            UpdateIndex(record);

            // Index changes are saved right away only without a transaction; inside one they wait
            // for the transaction to finish.
            if (!IsTransactionOpen)
                indexStore.SaveIfDirty(metaInfoOffSet);

            //Fire any triggers
            FireWriteTriggers(record.GetDataType(), record.Value(), TriggerAction.AfterUpdate);
        }

        #endregion

        #region Pointer Management

        /// <summary>
        /// Writes a long at the given position of the storage stream
        /// </summary>
        private void WriteLinkAt(long storageStreamPointer, long newPointerValue)
        {
            // Overwrites the long at an absolute position and leaves the stream after it, so
            // callers must seek again before further writes.
            storageStream.Seek(storageStreamPointer, SeekOrigin.Begin);
            WriteInt64(storageStream, newPointerValue);
        }

        /// <summary>
        /// Writes a long to the first or the second link slot at the given position
        /// </summary>
        private void WriteLinkOffset(long storageStreamPointer, long newPointerValue, bool firstSlot)
        {
            // A link entry holds two longs side by side; the first slot is at the position itself
            // and the second starts 8 bytes later, one long's width. UpdateRelatedLinks uses the
            // first slot for next links and the second for previous links.
            storageStream.Seek(firstSlot ? storageStreamPointer : storageStreamPointer + 8L, SeekOrigin.Begin);
            WriteInt64(storageStream, newPointerValue);
        }

        /// <summary>
        /// Updates the links of the related rows to point to the new location
        /// </summary>
        private void UpdateRelatedLinks(int type, long id, long newPointerValue)
        {
            // The filter carries the table offset and record id, and its IsNextLink and
            // IsPreviousLink predicates select which bindings point at this record.
            var filter = new RelatedRowFilter();
            filter.TableId = type;
            filter.Id = id;

            // HasChildTables is true when the table is on either side of any parent-child
            // relation, so only tables with no relations at all return early.
            if (!HasChildTables(filter.TableId))
                return;

            var lastModified = GetLastModified(storageStream);

            // Outside a transaction the link is written to disk; the in-memory column info is
            // updated in both cases, so later reads see the new location.
            foreach (ColumnBinding binding in lastModified.GetRecords().Where(filter.IsNextLink))
            {
                if (!IsTransactionOpen)
                    WriteLinkOffset(binding.Offset(), newPointerValue, true);

                binding.ColumnInfo().SetNextPointer(newPointerValue);
            }

            // Same pass for previous links, which are written into the second slot of each
            // binding's offset.
            foreach (ColumnBinding binding in lastModified.GetRecords().Where(filter.IsPreviousLink))
            {
                if (!IsTransactionOpen)
                    WriteLinkOffset(binding.Offset(), newPointerValue, false);

                binding.ColumnInfo().SetPreviousPointer(newPointerValue);
            }
        }

        #endregion

        #region Child/Parent Operations

        /// <summary>
        /// Queues the given object, or each item of the given array or list, as a child
        /// </summary>
        private void EnqueueChildren(Queue<ColumnMetadata2> queue, object value, Type type, Relationship relationship, Type parentType, object parent)
        {
            // A null member produces no children.
            if (value == null)
                return;

            // Arrays are tested before IList because arrays also implement IList, and an array's
            // own type is not generic, so the list branch would record its items as object instead
            // of the element type.
            if (value is Array)
            {
                var array = (Array)value;
                Type elementType = array.GetType().GetElementType();

                foreach (object item in array)
                {
                    var child = new ColumnMetadata2();
                    child.SetValue(item);
                    child.SetDataType(elementType);
                    child.SetRelation(relationship);
                    child.SetParentType(parentType);
                    child.SetParent(parent);
                    child.SetIsChild(true);
                    queue.Enqueue(child);
                }

                return;
            }

            if (value is IList)
            {
                var list = (IList)value;
                Type listType = list.GetType();
                // A non-generic list such as ArrayList gives object as the item type; a
                // List<Order> gives Order.
                Type itemType = listType.IsGenericType ? listType.GetGenericArguments()[0] : typeof(object);
                // The item type is passed to RegisterType before any item of it is queued.
                RegisterType(itemType);

                foreach (object item in list)
                {
                    var child = new ColumnMetadata2();
                    child.SetValue(item);
                    child.SetDataType(itemType);
                    child.SetRelation(relationship);
                    child.SetParentType(parentType);
                    child.SetParent(parent);
                    child.SetIsChild(true);
                    queue.Enqueue(child);
                }

                return;
            }

            // A value that is neither array nor list is queued as one child under the declared
            // type passed in, not its runtime type.
            var single = new ColumnMetadata2();
            single.SetValue(value);
            single.SetDataType(type);
            single.SetRelation(relationship);
            single.SetParentType(parentType);
            single.SetParent(parent);
            single.SetIsChild(true);
            queue.Enqueue(single);
        }

        /// <summary>
        /// Determines whether the specified type is or implements a generic list
        /// </summary>
        private static bool IsListType(Type type)
        {
            // Covers a type that is IList<T> itself, which an interface type does not list among
            // its own GetInterfaces.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                return true;

            // Covers classes implementing IList<T>; List<int> and int[] both match, so callers
            // check IsArray first when arrays need separate handling.
            foreach (Type interfaceType in type.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Recursively gets all the child ids of a parent id
        /// </summary>
        private IEnumerable<int> GetDescendantTables(int parentID)
        {
            // Breadth-first walk over ParentChildIds: for A with child B and B with child C, the
            // result is [B, C]. The start table itself is not included.
            var tables = new List<int>();
            var temp = new Queue<int>();

            temp.Enqueue(parentID);

            while (temp.Count > 0)
            {
                int current = temp.Dequeue();

                if (session.ParentChildIds.ContainsKey(current))
                {
                    foreach (int child in session.ParentChildIds[current])
                    {
                        tables.Add(child);
                        temp.Enqueue(child);
                    }
                }
            }

            return tables;
        }

        /// <summary>
        /// Recursively gets all the parents of a child id
        /// </summary>
        private IEnumerable<int> GetAncestorTables(int childID)
        {
            // Reverse walk: each step scans every parent's child set for the current table, so for
            // A over B over C, starting at C yields [B, A].
            var tables = new List<int>();
            var temp = new Queue<int>();

            temp.Enqueue(childID);

            while (temp.Count > 0)
            {
                int current = temp.Dequeue();

                foreach (var key in session.ParentChildIds)
                {
                    if (key.Value.Contains(current))
                    {
                        tables.Add(key.Key);
                        temp.Enqueue(key.Key);
                    }

                }
            }

            return tables;
        }

        /// <summary>
        /// Determines whether the specified type has children
        /// </summary>
        private bool HasChildTables(int type)
        {
            // The first test finds tables acting as parents, the second finds tables listed as a
            // child of any parent.
            return session.ParentChildIds.ContainsKey(type) || session.ParentChildIds.Values.Any(_ => _.Contains(type));
        }

        /// <summary>
        /// Loads the parent and child objects related to the given object
        /// </summary>
        private void LoadRelatedObjects(object value, Type type, long id)
        {
            if (value == null)
                return;

            // The queue holds members still to resolve; processed holds resolved entries so later
            // members can reuse their objects.
            var queue = new Queue<ColumnMetadata>();
            var processed = new List<ColumnMetadata>();

            // The root has no Relation, so it is never resolved itself and only serves to queue
            // its foreign-key members.
            var root = new ColumnMetadata();
            root.Value = value;
            root.SetDataType(type);
            root.SetVersion(id);
            queue.Enqueue(root);

            // Per owner object and member type, these count how many members of that type have
            // been resolved, giving each one an index into the related rows. The first member of a
            // type gets 0 and each later one 1, 2 and so on, so two Customer members on one owner
            // read rows 0 and 1.
            var childCounts = new Dictionary<object, Dictionary<Type, int>>();
            var parentCounts = new Dictionary<object, Dictionary<Type, int>>();

            while (queue.Count > 0)
            {
                ColumnMetadata current = queue.Dequeue();

                if (current.Relation.HasValue)
                {
                    object owner = current.Tag;
                    Type memberType = current.GetDataType();

                    if (current.Relation.Value == Relationship.Parent)
                    {
                        if (!parentCounts.ContainsKey(owner))
                        {
                            var counts = new Dictionary<Type, int>();
                            counts.Add(memberType, 0);
                            parentCounts.Add(owner, counts);
                        }
                        else if (!parentCounts[owner].ContainsKey(memberType))
                            parentCounts[owner].Add(memberType, 0);
                        else
                            parentCounts[owner][memberType] = parentCounts[owner][memberType] + 1;

                        // Parent relations are resolved by TryResolveChild; on false the member is
                        // not assigned and its own members are not walked.
                        if (!TryResolveChild(current, parentCounts[owner][memberType]))
                            continue;
                    }
                    else
                    {
                        if (!childCounts.ContainsKey(owner))
                        {
                            var counts = new Dictionary<Type, int>();
                            counts.Add(memberType, 0);
                            childCounts.Add(owner, counts);
                        }
                        else if (!childCounts[owner].ContainsKey(memberType))
                            childCounts[owner].Add(memberType, 0);
                        else
                            childCounts[owner][memberType] = childCounts[owner][memberType] + 1;

                        // Child relations are resolved by TryResolveParent, which returns false
                        // for arrays and lists because it assigns those itself, and for a missing
                        // row.
                        if (!TryResolveParent(queue, current, childCounts[owner][memberType]))
                            continue;
                    }

                    // The resolved value is set on the owner object in Tag, through whichever of
                    // field or property queued this entry.
                    if (current.TargetField != null)
                        current.TargetField.SetValue(current.Tag, current.Value);
                    else if (current.TargetProperty != null)
                        current.TargetProperty.SetValue(current.Tag, current.Value, null);
                }

                // Fields are linked before properties, and the entry joins processed only
                // afterwards, so it cannot match itself during its own linking.
                LinkFields(queue, current, processed);
                LinkProperties(queue, current, processed);
                processed.Add(current);
            }
        }

        /// <summary>
        /// Links the related properties to already loaded objects or queues them to be loaded
        /// </summary>
        private void LinkProperties(Queue<ColumnMetadata> queue, ColumnMetadata current, IEnumerable<ColumnMetadata> processed)
        {
            // Each foreign-key property either reuses a processed object or becomes a new queue
            // entry pointing back to its owner.
            foreach (KeyValuePair<PropertyInfo, Relationship> property in GetForeignKeyProperties(current.GetDataType()))
            {
                var state = new PropertyLinkState();
                state.Property = property;

                bool isChild = current.Relation == Relationship.Child;

                // Reuse is tried for Parent properties on the root or a child entry, and for Child
                // properties on a child entry whose owner type equals the property type; all other
                // cases always queue a load.
                if (((!current.Relation.HasValue || isChild) && property.Value == Relationship.Parent)
                    || (isChild && property.Value == Relationship.Child && current.MemberType == property.Key.PropertyType))
                {
                    // When a processed entry matches the property by PropertyLinkState.Matches,
                    // its loaded object is assigned directly and no load is queued.
                    ColumnMetadata existing = processed.FirstOrDefault(state.Matches);

                    if (existing != null)
                    {
                        property.Key.SetValue(current.Value, existing.Value, null);
                        continue;
                    }
                }

                // The new entry records the owner object in Tag, the owner's type in MemberType
                // and the owner's id in Offset; TryResolveParent reads these to find the related
                // rows.
                var child = new ColumnMetadata();
                child.SetDataType(property.Key.PropertyType);
                child.Relation = property.Value;
                child.MemberType = current.GetDataType();
                child.Tag = current.Value;
                child.Offset = current.GetVersion();
                child.TargetProperty = property.Key;
                queue.Enqueue(child);
            }
        }

        /// <summary>
        /// Links the related fields to already loaded objects or queues them to be loaded
        /// </summary>
        private void LinkFields(Queue<ColumnMetadata> queue, ColumnMetadata current, IEnumerable<ColumnMetadata> processed)
        {
            // Same as LinkProperties, but reuse of processed objects is tried only for Parent
            // fields of the root entry.
            foreach (KeyValuePair<FieldInfo, Relationship> field in GetForeignKeyFields(current.GetDataType()))
            {
                if (!current.Relation.HasValue && field.Value == Relationship.Parent)
                {
                    var state = new FieldLinkState();
                    state.Field = field;

                    ColumnMetadata existing = processed.FirstOrDefault(state.Matches);

                    if (existing != null)
                    {
                        field.Key.SetValue(current.Value, existing.Value);
                        continue;
                    }
                }

                var child = new ColumnMetadata();
                child.SetDataType(field.Key.FieldType);
                child.Relation = field.Value;
                child.MemberType = current.GetDataType();
                child.Tag = current.Value;
                child.Offset = current.GetVersion();
                child.TargetField = field.Key;
                queue.Enqueue(child);
            }
        }

        /// <summary>
        /// Reads the related rows of the given member; returns true if a single object was loaded
        /// </summary>
        private bool TryResolveParent(Queue<ColumnMetadata> queue, ColumnMetadata current, int index)
        {
            // For arrays and list types the rows are read for the element type; for example a
            // List<Order> member looks up rows of the Order table.
            Type elementType = current.GetDataType();

            if (current.GetDataType().IsArray)
                elementType = current.GetDataType().GetElementType();
            else if (IsListType(current.GetDataType()))
                elementType = current.GetDataType().IsGenericType ? current.GetDataType().GetGenericArguments()[0] : typeof(object);

            // A member whose element type has no table is left unresolved.
            if (!tableIds.ContainsKey(elementType))
                return false;

            // Related rows come from the owner's table, the element's table and the owner's id
            // kept in Offset.
            List<ChildValue> related = GetRelatedValues(tableIds[current.MemberType], tableIds[elementType], current.Offset);

            if (current.GetDataType().IsArray)
            {
                BuildChildArray(queue, current, elementType, related);
                return false;
            }

            // A list member is built and assigned by BuildChildList, so false stops the caller
            // from assigning it a second time.
            if (IsListType(current.GetDataType()))
            {
                BuildChildList(queue, current, elementType, related);
                return false;
            }

            // If there is no related row at this index, the member keeps its current value.
            if (related.Count <= index)
                return false;

            // A single member takes the row at its index; with one related row, index 0 loads it
            // and index 1 leaves the member as it was.
            object value = MaterializeObject(related[index].GetData(), elementType, related[index].GetVersion());
            current.Value = value;
            current.SetVersion(related[index].GetVersion());
            return true;
        }

        /// <summary>
        /// Creates a list of the related objects, assigns it to the member and queues each item
        /// </summary>
        private void BuildChildList(Queue<ColumnMetadata> queue, ColumnMetadata current, Type itemType, List<ChildValue> related)
        {
            // A List<T> is created when the member accepts one, otherwise the declared list type.
            Type listType = typeof(List<>).MakeGenericType(new[] { itemType });
            // For a member declared as IList<Order>, List<Order> is assignable and is created; for
            // a custom list class the declared type itself is created, which needs a parameterless
            // constructor.
            if (!current.GetDataType().IsAssignableFrom(listType))
                listType = current.GetDataType();
            object list = Activator.CreateInstance(listType);
            // Add is called through ICollection<T>, which both List<T> and any IList<T>
            // implementation provide.
            MethodInfo addMethod = typeof(ICollection<>).MakeGenericType(new[] { itemType }).GetMethod("Add");

            foreach (ChildValue childValue in related)
            {
                // Each item is materialized in row order and added to the list before it is
                // queued.
                object item = MaterializeObject(childValue.GetData(), itemType, childValue.GetVersion());
                addMethod.Invoke(list, new[] { item });

                var child = new ColumnMetadata();
                child.Value = item;
                child.SetDataType(itemType);
                // Queued items have no Relation, so like the root they are not resolved again and
                // only have their own members walked; their id is taken from the primary key
                // converted to long.
                child.SetVersion(Convert.ToInt64(GetPrimaryKey(itemType).GetValue(item, null)));
                queue.Enqueue(child);
            }

            // The finished list goes to the owner through whichever of field or property the entry
            // targets; when neither is set it is built but not assigned.
            if (current.TargetField != null)
            {
                current.TargetField.SetValue(current.Tag, list);
                return;
            }

            if (current.TargetProperty != null)
                current.TargetProperty.SetValue(current.Tag, list, null);
        }

        #endregion
    }
}

/*
 * Updates stored records and rebuilds object graphs from stored relationship links. UpdateRecord
 * checks that the row's type is registered and updates its indexes through changeLog. It finds the
 * record's current offset in the link table, rewrites the serialized data at that offset, and if
 * the data lands elsewhere it records the new offset and pushes it into every relationship link.
 * IsTransactionOpen decides whether offsets go straight to storageStream or are left to the bulk
 * buffer and change log. CascadeSave walks an object breadth-first with a queue of ColumnBinding,
 * where AssignFields and AssignProperties queue foreign-key members and TryLoadReference,
 * TryLinkParent and RebuildList fill them from stored records; GetDescendantIds, GetAncestorIds
 * and HasRelationship read schema.PageLinks as a map from a table id to its child table ids.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro.Constraint;
using Caching;
using SchemaClass;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private methods

        /// <summary>
        /// Private update implementation
        /// </summary>
        private void UpdateRecord(CharKeys row, long key)
        {
            // The type is checked before any index or storage work, so an unknown type fails with
            // nothing changed.
            if (!tableIds.ContainsKey(row.ValueType))
            {
                throw new NinjaDbProException("Type {0} not found in schema.  Key: {1}", new object[] { row.ValueType.Name, key });
            }

            var tableId = tableIds[row.ValueType];

            // Indexes are updated before the data is rewritten; the change log is saved at the end
            // only when no transaction is open.
            changeLog.UpdateIndexes(tableId, row.ValueType, row.Value, key);

            // The loaded link table serves both the old-offset lookup here and the link updates
            // further down.
            var relations = LoadTable(storageStream);

            var oldOffset = relations.GetLinkValue(tableId, key);

            // A key with no stored link has no location to overwrite, so it is reported with the
            // same message as an unknown type.
            if (!oldOffset.HasValue)
            {
                throw new NinjaDbProException("Type {0} not found in schema.  Key: {1}", new object[] { row.ValueType.Name, key });
            }

            var data = serializer.Serialize(row.Value, row.ValueType);

            // WriteRecordData starts at the old offset and returns where the data was actually
            // written, which the comparison below treats as possibly different.
            schema.DataStream.Seek(oldOffset.Value, System.IO.SeekOrigin.Begin);

            var newOffset = WriteRecordData(schema.DataStream, data, false, row.ValueType == typeof(TableIndex));

            // Only a moved record needs its cached offset, relationship links and old space
            // updated; for example old offset 4096 and new offset 8192 runs this block, while
            // equal offsets go straight to updating row.
            if (newOffset != oldOffset.Value)
            {
                // recordOffsets caches table id to record key to offset; the branches create
                // missing levels because Add would throw on an existing key.
                if (recordOffsets.ContainsKey(tableId))
                {
                    if (recordOffsets[tableId].ContainsKey(key))
                    {
                        recordOffsets[tableId][key] = newOffset;
                    }
                    else
                    {
                        recordOffsets[tableId].Add(key, newOffset);
                    }
                }
                else
                {
                    recordOffsets.Add(tableId, new Dictionary<long, long>());
                    recordOffsets[tableId].Add(key, newOffset);
                }

                UpdateRelationships(tableId, key, newOffset);

                // Inside a transaction the old block is looked up in bulkBuffer as a Record entry
                // and merged into free space; outside one, the new offset is written at the link's
                // other position in storageStream.
                if (IsTransactionOpen)
                {
                    var freed = bulkBuffer.FindEntry(BlockKind.Record, oldOffset.Value);
                    if (freed != null)
                    {
                        MergeFreeSpace(freed as StorageEntry);
                    }
                }
                else
                {
                    var linkPosition = relations.GetLinkOther(tableId, key);
                    if (linkPosition.HasValue)
                    {
                        WriteRecordId(linkPosition.Value, newOffset);
                    }
                }

                // The in-memory link is updated in both cases so later lookups in this run see the
                // new offset.
                relations.UpdateLinkOther(tableId, key, newOffset);
            }
            // row carries the new bytes, offset and key into UpdateIndexRow.
            row.Data = data;
            row.Offset = newOffset;
            row.Key = key;

            UpdateIndexRow(row);

            if (!IsTransactionOpen)
            {
                changeLog.SaveIfDirty(tableId);
            }

            // AfterUpdate triggers fire last, after storage, indexes and the change log are
            // handled.
            this.FireTriggers(row.ValueType, row.Value, TriggerAction.AfterUpdate);
        }

        /// <summary>
        /// Writes a 64-bit value at an absolute position in storageStream, independent of where the
        /// stream was before.
        /// </summary>
        private void WriteRecordId(long position, long value)
        {
            storageStream.Seek(position, SeekOrigin.Begin);
            WriteInt64(storageStream, value);
        }

        /// <summary>
        /// A link entry holds two 8-byte values, the parent offset at position and the child offset
        /// at position + 8; isParent picks which one is overwritten.
        /// </summary>
        private void WriteLinkId(long position, long value, bool isParent)
        {
            storageStream.Seek(isParent ? position : (position + 8), System.IO.SeekOrigin.Begin);
            WriteInt64(storageStream, value);
        }

        /// <summary>
        /// Rewrites the stored offset in every link where this record is the parent or the child;
        /// tables with no relationship return at once, disk writes happen only outside a
        /// transaction, and the owning objects are updated either way.
        /// </summary>
        private void UpdateRelationships(int tableId, long key, long offset)
        {
            var filter = new RecordFilter { TableId = tableId, RecordId = key };

            if (!HasRelationship(filter.TableId))
            {
                return;
            }

            var relations = LoadTable(storageStream);

            var parentLinks = relations.GetEntities().Where(filter.MatchesParent);
            foreach (var link in parentLinks)
            {
                if (!IsTransactionOpen)
                {
                    WriteLinkId(link.GetOffset(), offset, true);
                }

                link.GetOwner().SetParentOffset(offset);
            }

            var childLinks = relations.GetEntities().Where(filter.MatchesChild);
            foreach (var link in childLinks)
            {
                if (!IsTransactionOpen)
                {
                    WriteLinkId(link.GetOffset(), offset, false);
                }

                link.GetOwner().SetChildOffset(offset);
            }
        }

        /// <summary>
        /// A null value enqueues nothing; arrays enqueue each element typed by the array's element
        /// type, ILists each item typed by their first generic argument or object, and any other
        /// value is enqueued as one item, all flagged IsCascade with the same relationship and
        /// parent.
        /// </summary>
        private void EnqueueChildren(Queue<CharKeys> queue, object value, Type type, Relationship relationship, Type parentType, object parent)
        {
            if (value == null)
            {
                return;
            }

            if (value is Array)
            {
                var array = (Array)value;
                var elementType = array.GetType().GetElementType();

                foreach (var item in array)
                {
                    queue.Enqueue(new CharKeys { Value = item, ValueType = elementType, Relationship = relationship, ParentType = parentType, Parent = parent, IsCascade = true });
                }
            }
            else if (value is System.Collections.IList)
            {
                var list = (System.Collections.IList)value;

                var listType = list.GetType();

                var itemType = (listType.IsGenericType) ? listType.GetGenericArguments()[0] : typeof(object);

                EnsureTypeRegistered(itemType);

                foreach (var item in list)
                {
                    queue.Enqueue(new CharKeys { Value = item, ValueType = itemType, Relationship = relationship, ParentType = parentType, Parent = parent, IsCascade = true });
                }
            }
            else
            {
                queue.Enqueue(new CharKeys { Value = value, ValueType = type, Relationship = relationship, ParentType = parentType, Parent = parent, IsCascade = true });
            }
        }
        
        /// <summary>
        /// True when the type is the generic IList&lt;&gt; definition or implements IList&lt;T&gt;;
        /// a type implementing only the non-generic IList, such as ArrayList, gives false, while
        /// List&lt;int&gt; gives true through its interfaces.
        /// </summary>
        private static bool IsListType(Type type)
        {
            //If it is a list or implements IList we want to handle this
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>))
            {
                return true;
            }

            foreach (var iFace in type.GetInterfaces())
            {
                var assignable = iFace.IsGenericType && iFace.GetGenericTypeDefinition() == typeof(System.Collections.Generic.IList<>);
                if (assignable)
                {
                    return true;
                }
            }

            return false;

        }
        /// <summary>
        /// Gets all of the children of a type
        /// </summary>
        private System.Collections.Generic.IEnumerable<int> GetDescendantIds(int tableId)
        {

            // Breadth-first walk down PageLinks; the result holds children, grandchildren and so
            // on but not tableId itself, e.g. with {1: [2], 2: [3]} the call for 1 yields [2, 3].
            var result = new List<int>();

            var pending = new Queue<int>();

            pending.Enqueue(tableId);

            while (pending.Count > 0)
            {
                var current = pending.Dequeue();

                if (schema.PageLinks.ContainsKey(current))
                {
                    foreach (var childId in schema.PageLinks[current])
                    {
                        result.Add(childId);
                        pending.Enqueue(childId);
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Gets all the parents of a type
        /// </summary>
        private System.Collections.Generic.IEnumerable<int> GetAncestorIds(int tableId)
        {
            // Same walk in reverse, scanning every entry for a child list that contains the
            // current id; with {1: [2], 2: [3]} the call for 3 yields [2, 1].
            var result = new List<int>();

            var pending = new Queue<int>();

            pending.Enqueue(tableId);

            while (pending.Count > 0)
            {
                var current = pending.Dequeue();

                foreach (var kv in schema.PageLinks)
                {
                    if (kv.Value.Contains(current))
                    {
                        result.Add(kv.Key);
                        pending.Enqueue(kv.Key);
                    }
                }
            }

            return result;
        }

        private bool HasRelationship(int tableId)
        {
            // True if the table has children, or if any child list matches the IdListMatcher built
            // for this table id.
            var matcher = new IdListMatcher { TableId = tableId };

            return schema.PageLinks.ContainsKey(matcher.TableId) || schema.PageLinks.Values.Any(matcher.Matches);
        }

        /// <summary>
        /// Looks for circular relationships and sets the parent that was set to null for each circular group
        /// </summary>
        private void CascadeSave(object value, Type type, long key)
        {
            //The object cannot be null
            if (value == null)
            {
                return;
            }

            // visited keeps processed bindings so AssignFields and AssignProperties can point
            // parent references at objects already loaded instead of queuing new loads.
            var queue = new Queue<ColumnBinding>();
            var visited = new List<ColumnBinding>();

            queue.Enqueue(new ColumnBinding { Value = value, ValueType = type, Key = key });

            // Counts are kept per owning object and member type: the first binding seen gets 0 and
            // each later one adds 1, and that count becomes the index passed to TryLoadReference
            // or TryLinkParent, e.g. the third Child binding of one type on the same owner uses
            // index 2.
            var childCounts = new Dictionary<object, Dictionary<Type, int>>();
            var parentCounts = new Dictionary<object, Dictionary<Type, int>>();

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();

                if (current.Relationship != null)
                {
                    //Parent
                    if (current.Relationship.Value == Relationship.Parent)
                    {
                        var target = current.Target;
                        var valueType = current.ValueType;

                        if (!parentCounts.ContainsKey(target))
                        {
                            parentCounts.Add(target, new Dictionary<Type, int> { { valueType, 0 } });
                        }
                        else if (!parentCounts[target].ContainsKey(valueType))
                        {
                            parentCounts[target].Add(valueType, 0);
                        }
                        else
                        {
                            parentCounts[target][valueType] += 1;
                        }

                        // When no reference loads, the binding is dropped: no member is set and
                        // its own foreign keys are never queued.
                        if (!TryLoadReference(current, parentCounts[target][valueType]))
                        {
                            continue;
                        }
                    }
                    else //Child
                    {
                        var target = current.Target;
                        var valueType = current.ValueType;

                        if (!childCounts.ContainsKey(target))
                        {
                            childCounts.Add(target, new Dictionary<Type, int> { { valueType, 0 } });
                        }
                        else if (!childCounts[target].ContainsKey(valueType))
                        {
                            childCounts[target].Add(valueType, 0);
                        }
                        else
                        {
                            childCounts[target][valueType] += 1;
                        }
                        
                        if (!TryLinkParent(queue, current, childCounts[target][valueType]))
                        {
                            continue;
                        }
                    }

                    // The loaded value is stored into the owner's field, or its property when no
                    // field is set.
                    if (current.Field != null)
                    {
                        current.Field.SetValue(current.Target, current.Value);
                    }
                    else if (current.Property != null)
                    {
                        current.Property.SetValue(current.Target, current.Value, null);
                    }
                }

                // Fields are handled before properties, and the binding joins visited only after
                // both, so its own members cannot match it.
                AssignFields(queue, current, visited);

                AssignProperties(queue, current, visited);

                visited.Add(current);
            }
        }

        private void AssignProperties(Queue<ColumnBinding> queue, ColumnBinding binding, IEnumerable<ColumnBinding> visited)
        {
            // One matcher is reused across the loop, with its Property reset for each foreign key.
            var matcher = new PropertyPredicate();

            foreach (var foreignKey in GetForeignKeys(binding.ValueType))
            {
                matcher.Property = foreignKey;

                var isChild = binding.Relationship == Relationship.Child;

                // Reuse applies to parent-side keys on root or child bindings, and to child-side
                // keys on a child binding when the key's type equals that binding's declaring
                // type; all other keys are queued.
                if (((binding.Relationship == null || isChild) && foreignKey.Value == Relationship.Parent)
                    || (isChild && foreignKey.Value == Relationship.Child && binding.DeclaringType == foreignKey.Key.PropertyType))
                {
                    var found = visited.FirstOrDefault(matcher.Matches);
                    //We can safely set the value here because we know we have encountered this type before
                    if (found != null)
                    {
                        //SET BACKWARDS LOOKING PARENT REFERENCE TO THIS OBJECT
                        foreignKey.Key.SetValue(binding.Value, found.Value, null);
                        continue;
                    }
                }

                // The queued binding has no Value yet; Target is the owner and Offset is the
                // owner's key, which TryLinkParent uses to find linked records.
                queue.Enqueue(new ColumnBinding { ValueType = foreignKey.Key.PropertyType, Relationship = foreignKey.Value, DeclaringType = binding.ValueType, Target = binding.Value, Offset = binding.Key, Property = foreignKey.Key });
            }
        }

        private void AssignFields(Queue<ColumnBinding> queue, ColumnBinding binding, IEnumerable<ColumnBinding> visited)
        {
            foreach (var foreignKey in GetForeignKeyFields(binding.ValueType))
            {
                // Root and child bindings reuse visited objects for parent fields; other bindings
                // always queue a new load.
                if ((!binding.Relationship.HasValue || binding.Relationship == Relationship.Child) && foreignKey.Value == Relationship.Parent)
                {
                    var matcher = new FieldPredicate { Field2 = foreignKey };
                    var found = visited.FirstOrDefault(matcher.Matches);
                    if (found != null)
                    {
                        foreignKey.Key.SetValue(binding.Value, found.Value);
                        continue;
                    }
                }

                queue.Enqueue(new ColumnBinding { ValueType = foreignKey.Key.FieldType, Relationship = foreignKey.Value, DeclaringType = binding.ValueType, Target = binding.Value, Offset = binding.Key, Field = foreignKey.Key });
            }
        }

        /// <summary>
        /// Returns true only when a single member was loaded for the caller to assign; arrays and
        /// lists are filled here and return false so the caller assigns nothing more, and an
        /// unregistered element type also returns false.
        /// </summary>
        private bool TryLinkParent(Queue<ColumnBinding> queue, ColumnBinding binding, int index)
        {
            var itemType = binding.ValueType;

            if (binding.ValueType.IsArray)
            {
                itemType = binding.ValueType.GetElementType();
            }
            else if (IsListType(binding.ValueType))
            {
                itemType = (binding.ValueType.IsGenericType) ? binding.ValueType.GetGenericArguments()[0] : typeof(object);
            }

            if (!tableIds.ContainsKey(itemType))
            {
                return false;
            }

            // Finds the records of the item table linked to the owner's key in the declaring
            // table.
            var elements = FindRecords(tableIds[binding.DeclaringType], tableIds[itemType], binding.Offset);

            if (binding.ValueType.IsArray)
            {
                EnqueueArrayItems(queue, binding, itemType, elements);
                return false;
            }

            if (IsListType(binding.ValueType))
            {
                RebuildList(queue, binding, itemType, elements);
                return false;
            }

            // index picks among the found records, e.g. with 3 found, index 1 loads the second and
            // index 3 returns false.
            if (index >= elements.Count)
            {
                return false;
            }

            var loaded = LoadRecord(elements[index].Offset, itemType, elements[index].Key);

            binding.Value = loaded;

            binding.Key = elements[index].Key;

            return true;

        }

        /// <summary>
        /// Always builds a new List&lt;itemType&gt; from every found record and replaces the
        /// member's value with it.
        /// </summary>
        private void RebuildList(Queue<ColumnBinding> queue, ColumnBinding binding, Type itemType, List<ListElement> elements)
        {
            var listType = typeof(List<>).MakeGenericType(new[] { itemType });
            var list = (System.Collections.IList)Activator.CreateInstance(listType);

            foreach (var element in elements)
            {
                var item = LoadRecord(element.Offset, itemType, element.Key);

                list.Add(item);

                // Each item is queued with no relationship and keyed by its primary key converted
                // to Int64, so its own foreign keys are walked like the root object's.
                queue.Enqueue(new ColumnBinding { Value = item, ValueType = itemType, Key = Convert.ToInt64(GetPrimaryKey(itemType).GetValue(item, null)) });
            }

            // The field is preferred; with neither a field nor a property the built list is
            // discarded, though its items stay queued.
            if (binding.Field != null)
            {
                binding.Field.SetValue(binding.Target, list);
            }
            else if (binding.Property != null)
            {
                binding.Property.SetValue(binding.Target, list, null);
            }
        }

        #endregion
    }
}

using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using Caching.Internal;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Called when the identity of a stored object changes, updates the relationships that point to it
        /// </summary>
        private void DeleteCascade(int tableId, long oldId, long newId)
        {
            // Nothing is rewritten unless the table appears in the relationship map, either as a
            // parent key or inside some child list; tables with no links return before the index
            // is loaded.
            var filter = new DeleteFilter { Group = tableId, Key = oldId };
            if (!HasRelations(filter.Group)) return;

            var index = GetTable(session.RelationshipStream);
            // Slots whose first key matches the old id record this object on the first side of a
            // link; their stored identity and their offset are both moved to newId.
            foreach (var slot in index.GetSlots().Where(filter.MatchesFirstKey))
            {
                // The record bytes are rewritten in place only outside a transaction; inside one,
                // only the in-memory slot address changes.
                if (!IsTransactionOpen)
                    WriteIdentityAt(slot.GetValue(), newId, true);

                slot.GetAddress().SetOffset(newId);
            }

            // A second pass covers slots where the old id sits on the second side of a link,
            // updating the step instead of the offset, so one object can be fixed on both sides.
            foreach (var slot in index.GetSlots().Where(filter.MatchesSecondKey))
            {
                if (!IsTransactionOpen)
                    WriteIdentityAt(slot.GetValue(), newId, false);

                slot.GetAddress().SetStep(newId);
            }
        }

        /// <summary>
        /// Populates store with objectToStore, or with each item when objectToStore is an array or a list
        /// </summary>
        /// <param name="store">The queue to put objects contained inside objectToStore into</param>
        /// <param name="objectToStore">The object or collection to store</param>
        /// <param name="objectToStoreType">The type of objectToStore</param>
        /// <param name="relationship">Parent or Child</param>
        /// <param name="parentType">Type of the parent</param>
        /// <param name="parent">Parent for objectToStore</param>
        private void EnqueueValues(Queue<Engine> store, object objectToStore, Type objectToStoreType, Relationship relationship, Type parentType, object parent)
        {
            // A null member adds nothing to the queue, so null children and parents are simply
            // skipped.
            if (objectToStore == null) return;

            // Arrays are unrolled item by item, and every item takes the array's element type
            // rather than its own runtime type.
            if (objectToStore is Array)//Dealing with an Array type
            {
                var arrayList = (Array)objectToStore;
                var listType = arrayList.GetType().GetElementType();
                foreach (var o in arrayList)
                {
                    store.Enqueue(new Engine { Value = o, ValueType = listType, Relationship = relationship, ParentType = parentType, Parent = parent, UseObjectTracking = true });
                }
            }
            else if (objectToStore is IList)
            {
                var list = (IList)objectToStore;
                var type = list.GetType();
                // A non-generic IList has no element type to read, so its items are queued as
                // object.
                var genericType = type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
                // The element type is registered before its items are queued, so a table id exists
                // for it when they are stored.
                RegisterTableId(genericType);

                foreach (var o in list)
                {
                    store.Enqueue(new Engine { Value = o, ValueType = genericType, Relationship = relationship, ParentType = parentType, Parent = parent, UseObjectTracking = true });
                }
            }
            else
            {
                // Anything that is neither an array nor an IList is queued as one value with the
                // declared type passed in.
                store.Enqueue(new Engine { Value = objectToStore, ValueType = objectToStoreType, Relationship = relationship, ParentType = parentType, Parent = parent, UseObjectTracking = true });
            }
        }

        /// <summary>
        /// Determines whether the type is or implements a generic IList
        /// </summary>
        private static bool IsListType(Type type)
        {
            // This checks IList<T> itself first, because an interface type does not list itself
            // among its own GetInterfaces results.
            if (type.IsGenericType && type.GetGenericTypeDefinition() == typeof(IList<>))
                return true;

            foreach (var interfaceType in type.GetInterfaces())
            {
                if (interfaceType.IsGenericType && interfaceType.GetGenericTypeDefinition() == typeof(IList<>))
                    return true;
            }

            return false;
        }

        /// <summary>
        /// Gets all child ids from the relationship collection
        /// </summary>
        private IEnumerable<int> GetDescendantIds(int parentIndex)
        {
            List<int> returnList = new List<int>();

            //This is a tree, we need to get the child of the current childIndex then we need to all
            //find the children of those children, etc.  
            var parents = new Queue<int>();
            // Breadth-first walk: the start id is not included in the result, but every child at
            // every depth is. A cycle in childIds would keep this loop running forever.
            parents.Enqueue(parentIndex);

            while (parents.Count > 0)
            {
                var nextIndex = parents.Dequeue();

                // Ids with no entry in childIds are leaves and add nothing.
                if (childIds.ContainsKey(nextIndex))
                {
                    foreach (var nextChild in childIds[nextIndex])
                    {
                        returnList.Add(nextChild);
                        parents.Enqueue(nextChild);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Finds all ids that relate to the child
        /// </summary>
        private IEnumerable<int> GetAncestorIds(int childIndex)
        {
            //This is a tree, we need to get the parent of the current childIndex then we need to all
            //find the parents of those parents, etc.  
            List<int> returnList = new List<int>();
            var childs = new Queue<int>();
            childs.Enqueue(childIndex);

            while (childs.Count > 0)
            {
                var nextIndex = (int) childs.Dequeue();

                // Parents are found by scanning every child list, so each step costs the full map.
                // An id listed under several parents yields all of them, and a shared ancestor can
                // appear more than once.
                foreach (var relationship in childIds)
                {
                    if (relationship.Value.Contains(nextIndex))
                    {
                        returnList.Add(relationship.Key);
                        childs.Enqueue(relationship.Key);
                    }
                }
            }

            return returnList;
        }

        /// <summary>
        /// Looks up whether this id has a relationship in the relationship collection
        /// </summary>
        private bool HasRelations(int index)
        {
            //Search for this key within our collection to determine whether we are a parent or a child
            return childIds.ContainsKey(index) || childIds.Values.Any(value => value.Contains(index));
        }

        /// <summary>
        /// Fills the related objects of value with objects that can be found in the database
        /// </summary>
        /// <param name="value">The root object</param>
        /// <param name="valueType">Type of the root object</param>
        /// <param name="id">Id of the root object</param>
        private void ResolveGraph(object value, Type valueType, long id)
        {
            if (value == null) return;

            var queue = new Queue<ObjectNode>();
            var foundList = new List<ObjectNode>();
            // The root has no Relationship, so it skips the loading branch and only queues its
            // related members.
            queue.Enqueue(new ObjectNode { Value = value, ValueType = valueType, Id = id });

            // These per-parent, per-type counters pick the nth matching record. The first member
            // of a given type on a parent uses index 0, the second uses 1, and so on. For example,
            // two Address properties on one parent load records 0 and 1.
            Dictionary<object, Dictionary<Type, int>> foundObjectsForStore = new Dictionary<object, Dictionary<Type, int>>();
            // Parent lookups keep their own counters, separate from child lookups, so the two
            // kinds of relation never move each other's index.
            Dictionary<object, Dictionary<Type, int>> foundObjectsForParent = new Dictionary<object, Dictionary<Type, int>>();

            while (queue.Count > 0)
            {
                var current = queue.Dequeue();
                if (current.Relationship.HasValue)
                {
                    var parent = current.Parent;
                    var currentType = current.ValueType;
                    bool found;

                    if (current.Relationship.Value == Relationship.Parent)
                    {
                        if (!foundObjectsForParent.ContainsKey(parent))
                        {
                            foundObjectsForParent.Add(parent, new Dictionary<Type, int>() { { currentType, 0 } });
                        }
                        else if (!foundObjectsForParent[parent].ContainsKey(currentType))
                        {
                            foundObjectsForParent[parent].Add(currentType, 0);
                        }
                        else
                        {
                            foundObjectsForParent[parent][currentType] = foundObjectsForParent[parent][currentType] + 1;
                        }

                        found = TryLoadReference(current, foundObjectsForParent[parent][currentType]);
                    }
                    else
                    {
                        if (!foundObjectsForStore.ContainsKey(parent))
                        {
                            foundObjectsForStore.Add(parent, new Dictionary<Type, int>() { { currentType, 0 } });
                        }
                        else if (!foundObjectsForStore[parent].ContainsKey(currentType))
                        {
                            foundObjectsForStore[parent].Add(currentType, 0);
                        }
                        else
                        {
                            foundObjectsForStore[parent][currentType] = foundObjectsForStore[parent][currentType] + 1;
                        }

                        found = TryResolveReference(queue, current, foundObjectsForStore[parent][currentType]);
                    }

                    // Nodes whose lookup failed are dropped without their members being walked.
                    // Arrays and lists also land here, because they assign themselves and queue
                    // their own items.
                    if (!found) continue;

                    if (current.Field != null)
                    {
                        current.Field.SetValue(current.Parent, current.Value);
                    }
                    else if (current.Property != null)
                    {
                        current.Property.SetValue(current.Parent, current.Value, null);
                    }
                }

                SetFieldRelations(queue, current, foundList);
                SetPropertyRelations(queue, current, foundList);
                // A node goes into foundList only after its members are queued, so it cannot match
                // itself while its own relations are being set.
                foundList.Add(current);
            }
        }

        /// <summary>
        /// Found objects that are connected via properties and set the related object or queue; those related queue up as well
        /// </summary>
        /// <param name="queue">The queue to keep track of what needs to be resolved</param>
        /// <param name="current">The current object to operate on</param>
        /// <param name="foundList">The objects already resolved</param>
        private void SetPropertyRelations(Queue<ObjectNode> queue, ObjectNode current, IEnumerable<ObjectNode> foundList)
        {
            foreach (var propertyInfo in GetForeignKeyProperties(current.ValueType))
            {
                var match = new PropertyMatch { Relation = propertyInfo };

                // For a root or child node, a parent-typed property can reuse an object already
                // resolved in this graph. This keeps back-references on the same instance instead
                // of loading a copy.
                if (((!current.Relationship.HasValue || current.Relationship == Relationship.Child) && propertyInfo.Value == Relationship.Parent)
                    || (current.Relationship == Relationship.Child && propertyInfo.Value == Relationship.Child && current.ParentType == propertyInfo.Key.PropertyType))
                {
                    //Check for reference in stack
                    var v = foundList.FirstOrDefault(match.MatchesPropertyType);
                    if (v != null)
                    {
                        propertyInfo.Key.SetValue(current.Value, v.Value, null);
                        continue;
                    }
                }

                //The object doesn't exist in the stack, push it and handle this on the next iteration
                queue.Enqueue(new ObjectNode
                {
                    ValueType = propertyInfo.Key.PropertyType,
                    Relationship = propertyInfo.Value,
                    ParentType = current.ValueType,
                    Parent = current.Value,
                    ParentId = current.Id,
                    Property = propertyInfo.Key
                });
            }
        }

        /// <summary>
        /// Found objects that are connected via fields and set the related object or queue; those related queue up as well
        /// </summary>
        /// <param name="queue">The queue to keep track of what needs to be resolved</param>
        /// <param name="current">The current object to operate on</param>
        /// <param name="foundList">The objects already resolved</param>
        private void SetFieldRelations(Queue<ObjectNode> queue, ObjectNode current, IEnumerable<ObjectNode> foundList)
        {
            foreach (var fieldInfo in GetForeignKeyFields(current.ValueType))
            {
                // Fields reuse an already-resolved object only for the root node. On any other
                // node every field is queued for a fresh lookup.
                if (!current.Relationship.HasValue && fieldInfo.Value == Relationship.Parent)
                {
                    var match = new FieldMatch { Relation = fieldInfo };
                    var matchedObject = foundList.FirstOrDefault(match.MatchesFieldType);
                    if (matchedObject != null)
                    {
                        fieldInfo.Key.SetValue(current.Value, matchedObject.Value);
                        continue;
                    }
                }

                queue.Enqueue(
                    new ObjectNode
                        {
                            ValueType = fieldInfo.Key.FieldType,
                            Relationship = fieldInfo.Value,
                            ParentType = current.ValueType,
                            Parent = current.Value,
                            ParentId = current.Id,
                            Field = fieldInfo.Key
                        });
            }
        }

        /// <summary>
        /// Loads the child object, array or list related to the parent of current
        /// </summary>
        private bool TryResolveReference(Queue<ObjectNode> queue, ObjectNode current, int index)
        {
            Type itemType = current.ValueType;
            if (current.ValueType.IsArray)
            {
                itemType = current.ValueType.GetElementType();
            }
            else if (IsListType(current.ValueType))
            {
                itemType = current.ValueType.IsGenericType ? current.ValueType.GetGenericArguments()[0] : typeof(object);
            }

            // An item type with no table id has never been stored, so there is nothing to load.
            if (!tableIds.ContainsKey(itemType)) return false;

            var records = FindRecords(tableIds[current.ParentType], tableIds[itemType], current.ParentId);

            if (current.ValueType.IsArray)
            {
                LoadArrayValue(queue, current, itemType, records);
                // Arrays and lists report false even after they are filled, because the member has
                // already been assigned and the caller must not assign it again.
                return false;
            }

            if (IsListType(current.ValueType))
            {
                LoadListValue(queue, current, itemType, records);
                return false;
            }

            // With no matching records a single reference is left as it was. An array or list
            // still gets an empty collection.
            if (records.Count <= index) return false;

            // On a child record the step holds the data position and the maximum holds the child
            // id. TryLoadReference reads the offset and minimum for the parent side.
            object rObject = ReadObject(records[index].GetStep(), itemType, records[index].GetMaximum());
            current.Value = rObject;
            current.Id = records[index].GetMaximum();
            return true;
        }

        /// <summary>
        /// Builds a list from the related records and assigns it to the member of current
        /// </summary>
        private void LoadListValue(Queue<ObjectNode> queue, ObjectNode current, Type itemType, List<ColumnLayout> records)
        {
            var listType = typeof(List<>).MakeGenericType(new Type[] { itemType });
            var list = (IList)Activator.CreateInstance(listType);

            foreach (var record in records)
            {
                var item = ReadObject(record.GetStep(), itemType, record.GetMaximum());
                list.Add(item);
                queue.Enqueue(new ObjectNode
                {
                    Value = item,
                    ValueType = itemType,
                    Id = Convert.ToInt64(GetPrimaryKeyProperty(itemType).GetValue(item, null))
                });
            }

            if (current.Field != null)
            {
                current.Field.SetValue(current.Parent, list);
                return;
            }

            if (current.Property != null)
            {
                current.Property.SetValue(current.Parent, list, null);
            }
        }

        /// <summary>
        /// Builds an array from the related records and assigns it to the member of current
        /// </summary>
        private void LoadArrayValue(Queue<ObjectNode> queue, ObjectNode current, Type itemType, List<ColumnLayout> records)
        {
            Array array = Array.CreateInstance(itemType, records.Count);

            for (int i = 0; i < records.Count; i++)
            {
                var item = ReadObject(records[i].GetStep(), itemType, records[i].GetMaximum());
                array.SetValue(item, i);
                queue.Enqueue(new ObjectNode
                {
                    Value = item,
                    ValueType = itemType,
                    Id = Convert.ToInt64(GetPrimaryKeyProperty(itemType).GetValue(item, null))
                });
            }

            if (current.Field != null)
            {
                current.Field.SetValue(current.Parent, array);
                return;
            }

            if (current.Property != null)
            {
                current.Property.SetValue(current.Parent, array, null);
            }
        }

        /// <summary>
        /// Gets the object from the cache or else from disk.
        /// </summary>
        private object ReadObject(long seekPosition, Type valueType, long id)
        {
            // A cache hit is returned as it is, so unlike a disk read the dirty flag is not reset
            // here.
            var cachedObject = GetCachedObject(valueType, id);
            if (cachedObject != null) 
                return cachedObject;

            session.DataStream.Seek(seekPosition, SeekOrigin.Begin);
            var t = ReadRecordBytes(session.DataStream);

            object value;
            try
            {
                // The key index is updated only after a read that succeeds. Corrupted bytes give
                // null and leave the index unchanged.
                value = session.Serializer.Deserialize((byte[])t, valueType);
                var item = new ObjectNode
                               {Bytes = t as byte[], ValueType = valueType, Id = id};

                UpdateKeyIndex(item);
            }
            catch (BytesCorruptedException)
            {
                value = null;
            }

            if (value != null)
            {
                // Freshly read objects are marked clean, so loading by itself never makes them
                // look modified.
                var dirtyProperty = GetDirtyFlagProperty(valueType);
                if (dirtyProperty != null)
                    dirtyProperty.SetValue(value, false, null);
            }

            return value;
        }

        /// <summary>
        /// Gets the cache key name for the value type and id
        /// </summary>
        private string BuildCacheKey(Type valueType, long id)
        {
            return string.Format(NinjaDbProStrings.CacheKeyName, valueType.FullName, id);
        }

        /// <summary>
        /// Looks in the cache for the instance
        /// </summary>
        private object GetCachedObject(Type valueType, long id)
        {
            string key = BuildCacheKey(valueType, id);

            object objectValue = storage.GetBytes(key);

            // Anything that is not a byte array, null included, counts as a cache miss.
            if (!(objectValue is byte[])) return null;

            //Turn bytes into object type
            return session.Serializer.Deserialize((byte[]) objectValue, valueType);
        }

        /// <summary>
        /// Call this method to determine which object the child is related to 
        /// </summary>
        private bool TryLoadReference(ObjectNode current, int index)
        {
            // Here the current type is the first key and the parent type the second, the reverse
            // of the FindRecords call in TryResolveReference.
            if (!tableIds.ContainsKey(current.ValueType)) return false;
            var relatedRecord = FindRecord(tableIds[current.ValueType], tableIds[current.ParentType], current.ParentId, index) as ColumnLayout;
            if (relatedRecord == null) return false;
           
            object rObject = ReadObject(relatedRecord.GetOffset(), current.ValueType, relatedRecord.GetMinimum());

            current.Value = rObject;
            current.Id = relatedRecord.GetMinimum();
            return true;
        }
    }
}

/*
 * Loads related child objects for one queued PropertyMapping. BuildObjectFromQueue works out the
 * element type of the mapping and looks up rows linked to the parent type through GetRowsByIndex.
 * It then either reads one related object into the mapping or hands the rows to a collector for
 * arrays or generic enumerables. Each collector assigns a filled collection to the mapping's field
 * or property on DefaultValue. It also enqueues one new PropertyMapping per child, so the caller
 * can keep walking the object graph through the shared queue.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Returns true only when a single related object was read and stored in queueItem.Value.
        /// It returns false when the type is unregistered or no rows were found, and also after
        /// either collector has filled a collection. In the single case, index must fall within
        /// foundRows.
        /// </summary>
        private async Task<bool> BuildObjectFromQueue(Queue<PropertyMapping> queue, PropertyMapping queueItem, int index, CancellationToken token)
        {
            Type type = queueItem.DataType;

            // For example, Order[] resolves to Order, and an enumerable generic type resolves to
            // its generic element type; any other type is used as is.
            if (queueItem.DataType.IsArray)
            {
                type = queueItem.DataType.GetElementType();
            }
            else if (MetadataCache.IsEnumerableType(queueItem.DataType))
            {
                type = MetadataCache.GetGenericElementType(queueItem.DataType);
            }

            if (!databaseContext.ColumnOffsets.ContainsKey(type))
            {
                return false;
            }

            // Both the parent's and the child's type must be in databaseContext.ColumnOffsets; a missing
            // parent type throws, a missing child type returns false just above.
            List<RecordKey> foundRows = await GetRowsByIndex(databaseContext.ColumnOffsets[queueItem.DeclaringType], databaseContext.ColumnOffsets[type], queueItem.Offset).ConfigureAwait(false);

            // The array test runs before the enumerable test, so array types always go to the
            // array collector.
            if (queueItem.DataType.IsArray)
            {
                await CollectFieldRelationsAsync(queue, queueItem, type, foundRows, token).ConfigureAwait(false);
                return false;
            }

            if (MetadataCache.IsEnumerableType(queueItem.DataType))
            {
                await CollectPropertyRelationsAsync(queue, queueItem, type, foundRows, token).ConfigureAwait(false);
                return false;
            }

            if (foundRows.Count == 0)
            {
                return false;
            }

            // Here Expiry gets the row offset, while the collectors store each child's primary key
            // in Expiry.
            object result = await ReadObjectAsync(foundRows[index].GetRevision(), type, foundRows[index].GetOffset(), token).ConfigureAwait(false);
            queueItem.Value = result;
            queueItem.Expiry = foundRows[index].GetOffset();
            return true;
        }

        private async Task CollectFieldRelationsAsync(Queue<PropertyMapping> queue, PropertyMapping queueItem, Type type, List<RecordKey> foundRows, CancellationToken token)
        {
            // The array is sized to the row count, so zero rows still assigns an empty array.
            Array array = Array.CreateInstance(type, foundRows.Count);

            for (int i = 0; i < foundRows.Count; i++)
            {
                token.ThrowIfCancellationRequested();
                object result = await ReadObjectAsync(foundRows[i].GetRevision(), type, foundRows[i].GetOffset(), token).ConfigureAwait(false);
                array.SetValue(result, i);

                // Each child type needs a primary key property, and its value must convert to long
                // or Convert.ToInt64 throws.
                PropertyInfo restAttribute = MetadataCache.GetPrimaryKeyProperty(type);
                long primarykey = Convert.ToInt64(restAttribute.GetValue(result, null));

                PropertyMapping child = new PropertyMapping();
                child.Value = result;
                child.DataType = type;
                child.Expiry = primarykey;
                queue.Enqueue(child);
            }

            // The field takes precedence over the property, and DefaultValue is the instance
            // written to. If neither is set, the collection is dropped, but the children stay
            // enqueued.
            if (queueItem.Field != null)
                queueItem.Field.SetValue(queueItem.DefaultValue, array);
            else if (queueItem.Property != null)
                queueItem.Property.SetValue(queueItem.DefaultValue, array, null);
        }

        private async Task CollectPropertyRelationsAsync(Queue<PropertyMapping> queue, PropertyMapping queueItem, Type type, List<RecordKey> foundRows, CancellationToken token)
        {
            // List<T> is built by reflection so the assigned value has the element's concrete
            // type, such as List<Order>, and can be stored in a member of that type.
            Type typedType = typeof (List<>).MakeGenericType(type);

            IList list = (IList) Activator.CreateInstance(typedType);

            foreach (RecordKey metaData in foundRows)
            {
                token.ThrowIfCancellationRequested();
                object result = await ReadObjectAsync(metaData.GetRevision(), type, metaData.GetOffset(), token).ConfigureAwait(false);
                list.Add(result);

                PropertyInfo restAttribute = MetadataCache.GetPrimaryKeyProperty(type);
                long primarykey = Convert.ToInt64(restAttribute.GetValue(result, null));

                PropertyMapping child = new PropertyMapping();
                child.Value = result;
                child.DataType = type;
                child.Expiry = primarykey;
                queue.Enqueue(child);
            }

            if (queueItem.Field != null)
                queueItem.Field.SetValue(queueItem.DefaultValue, list);
            else if (queueItem.Property != null)
                queueItem.Property.SetValue(queueItem.DefaultValue, list, null);
        }

        /// <summary>
        /// Matches needs exact type equality, so a mapping whose DataType is a subtype of the
        /// field's declared type does not match.
        /// </summary>
        private sealed class FieldRelationContext
        {
            public Tuple<FieldInfo, Relationship> Relation;

            public bool Matches(PropertyMapping mapping)
            {
                return mapping.DataType == Relation.Item1.FieldType;
            }
        }

        private sealed class PropertyRelationContext
        {
            public Tuple<PropertyInfo, Relationship> Relation;

            public bool Matches(PropertyMapping mapping)
            {
                return mapping.DataType == Relation.Item1.PropertyType;
            }
        }
    }
}

/*
 * Moves related records between storage and object graphs by way of work queues. ReadFieldsAsync
 * reads each stored record of one type and builds a typed list that it assigns to a bound member.
 * It also queues a descriptor for every record it reads. SaveRecordAsync turns an array, a list or
 * a single related object into queue entries that carry the relationship and the owner.
 * LoadTableAsync gives a type a new table number the first time it is seen, and the list path
 * calls it before queueing. The two filter classes match descriptors against the declared type of
 * a mapped field or property.
 */
using KellermanSoftware.Indexing;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
#pragma warning disable 1591

namespace KellermanSoftware.NinjaWinRTDatabase
{   
    /// <summary>
    /// Implemenation of NinjaDatabase for the WinMD
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Loads the stored records of the column type into a new list and assigns it to the bound member
        /// </summary>
        private async Task ReadFieldsAsync(Queue<MemberDescriptor> pendingItems, MemberDescriptor binding, Type columnType, List<DataRecord> columns, CancellationToken cancelToken)
        {
            // The list is built as List<columnType> through reflection, so the member receives its
            // real element type rather than List<object>. The non-generic IList view lets values
            // be added without knowing that type at compile time.
            Type itemType = typeof(List<>).MakeGenericType(new Type[] { columnType });
            IList items = (IList)Activator.CreateInstance(itemType);

            foreach (DataRecord column in columns)
            {
                // Checked before each read, so a cancelled load stops between records and the
                // bound member is never assigned.
                cancelToken.ThrowIfCancellationRequested();

                object value = await ReadValueAsync(column.Offset, columnType, column.Delay, cancelToken).ConfigureAwait(false);
                items.Add(value);

                // The identity value is read from each record and converted to long, so a
                // non-numeric identity makes Convert.ToInt64 throw.
                PropertyInfo property = ReflectionCache.GetIdentityProperty(columnType);
                long id = Convert.ToInt64(property.GetValue(value, null));

                MemberDescriptor entry = new MemberDescriptor();
                entry.Instance = value;
                entry.RecordType = columnType;
                entry.RecordId = id;
                // Every loaded record is queued so the caller can go on to resolve that record's
                // own relationships.
                pendingItems.Enqueue(entry);
            }

            // A field binding takes priority over a property binding. If neither is set, the list
            // is built and then dropped.
            if (binding.Field != null)
            {
                binding.Field.SetValue(binding.Instance, items);
            }
            else if (binding.Property != null)
            {
                binding.Property.SetValue(binding.Instance, items, null);
            }
        }

        /// <summary>
        /// Queues the related object, or each element of a related array or list, for saving
        /// </summary>
        private async Task SaveRecordAsync(Queue<ColumnInfo> queue, object source, Type itemType, Relationship relationship, Type columnType, object owner)
        {
            if (source == null)
                return;

            // Arrays implement IList, so this test must come before the list branch. The element
            // type comes from the array's runtime type.
            if (source is Array)
            {
                Array array = (Array)source;
                Type elementType = array.GetType().GetElementType();

                foreach (object item in array)
                {
                    ColumnInfo info = new ColumnInfo();
                    info.SetValue(item);
                    info.RecordType = elementType;
                    info.SetRelationship(relationship);
                    info.SetSourceType(columnType);
                    info.SetExtra(owner);
                    info.SetFlag(true);
                    queue.Enqueue(info);
                }
            }
            else if (source is IList)
            {
                IList items = (IList)source;
                Type listType = items.GetType();
                Type elementType = ReflectionCache.GetCollectionItemType(listType);

                // Makes sure the element type has a table number before any of its items are
                // queued.
                await LoadTableAsync(elementType).ConfigureAwait(false);

                foreach (object item in items)
                {
                    ColumnInfo info = new ColumnInfo();
                    info.SetValue(item);
                    info.RecordType = elementType;
                    info.SetRelationship(relationship);
                    info.SetSourceType(columnType);
                    info.SetExtra(owner);
                    info.SetFlag(true);
                    queue.Enqueue(info);
                }
            }
            else
            {
                // Any other object is queued as one record under the declared itemType, not its
                // runtime type.
                ColumnInfo info = new ColumnInfo();
                info.SetValue(source);
                info.RecordType = itemType;
                info.SetRelationship(relationship);
                info.SetSourceType(columnType);
                info.SetExtra(owner);
                info.SetFlag(true);
                queue.Enqueue(info);
            }
        }

        /// <summary>
        /// Registers the type with the next free number if it is not known yet
        /// </summary>
        private async Task LoadTableAsync(Type columnType)
        {
            if (core.TableIds.ContainsKey(columnType))
            {
                return;
            }

            // Takes the next number after the highest in use. With existing numbers 1 and 3 the
            // new type gets 4, and with none it gets 1. Gaps are never reused.
            int columnIndex = core.TableIds.Values.Any() ? core.TableIds.Values.Max() : 0;
            core.TableIds.Add(columnType, columnIndex + 1);

            // Runs only when a new type has just been registered, because known types return early
            // above.
            await SetSyncModeAsync(false).ConfigureAwait(false);
        }

        private sealed class FieldFilter
        {
            public Tuple<FieldInfo, Relationship> Mapping;

            public bool Matches(MemberDescriptor descriptor)
            {
                // Uses exact type equality, so a descriptor for a derived type does not match.
                return descriptor.RecordType == Mapping.Item1.FieldType;
            }
        }

        private sealed class PropertyFilter
        {
            public Tuple<PropertyInfo, Relationship> Mapping;

            public bool Matches(MemberDescriptor descriptor)
            {
                return descriptor.RecordType == Mapping.Item1.PropertyType;
            }
        }
    }
}

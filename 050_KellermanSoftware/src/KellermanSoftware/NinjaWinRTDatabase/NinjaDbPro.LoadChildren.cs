using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Loads the child records of a member and queues the loaded objects
        /// </summary>
        /// <param name="queue">The queue of members still to be loaded</param>
        /// <param name="descriptor">The member to load</param>
        /// <param name="index">The child record to use for a single value member</param>
        /// <param name="token">Cancellation token</param>
        /// <returns>True if a single value was loaded into the member</returns>
        private async Task<bool> EnqueueRecordAsync(Queue<MemberDescriptor> queue, MemberDescriptor descriptor, int index, CancellationToken token)
        {
            // A single value member keeps its own record type as the child type.
            Type childType = descriptor.RecordType;

            //Get the element type of arrays and lists
            if (descriptor.RecordType.IsArray)
                childType = descriptor.RecordType.GetElementType();
            else if (ReflectionCache.IsListType(descriptor.RecordType))
                childType = ReflectionCache.GetCollectionItemType(descriptor.RecordType);

            //The child type has no table
            if (!core.TypeIds.ContainsKey(childType))
                return false;

            //Read the child records from the backing store
            List<DataRecord> children = await SelectRecordsAsync(core.TypeIds[descriptor.ParentType], core.TypeIds[childType], descriptor.ParentId).ConfigureAwait(false);

            // Arrays are handled first, and each branch returns, so an array member never reaches
            // the list or single value handling.
            if (descriptor.RecordType.IsArray)
            {
                // Returns false because an array member is not a single value, even when elements
                // were loaded.
                await WriteFieldsAsync(queue, descriptor, childType, children, token).ConfigureAwait(false);
                return false;
            }

            if (ReflectionCache.IsListType(descriptor.RecordType))
            {
                await ReadFieldsAsync(queue, descriptor, childType, children, token).ConfigureAwait(false);
                return false;
            }

            // With no child records a single member is left unchanged and the call reports that
            // nothing was loaded.
            if (children.Count == 0)
                return false;

            //Single value member
            object value = await ReadValueAsync(children[index].Offset, childType, children[index].Delay, token).ConfigureAwait(false);
            descriptor.Value = value;
            // The record id comes from the same child record's Delay that was passed to
            // ReadValueAsync.
            descriptor.RecordId = children[index].Delay;
            return true;
        }

        /// <summary>
        /// Reads the child records into an array, sets the array on the member and queues each loaded object
        /// </summary>
        /// <param name="queue">The queue of members still to be loaded</param>
        /// <param name="descriptor">The array member</param>
        /// <param name="itemType">The element type of the array</param>
        /// <param name="records">The child records</param>
        /// <param name="token">Cancellation token</param>
        private async Task WriteFieldsAsync(Queue<MemberDescriptor> queue, MemberDescriptor descriptor, Type itemType, List<DataRecord> records, CancellationToken token)
        {
            // The array length equals the record count, so zero records still produces an empty
            // array that is set on the member.
            Array values = Array.CreateInstance(itemType, records.Count);

            for (int index = 0; index < records.Count; index++)
            {
                // Cancellation is checked per element; cancelling mid-loop throws before the array
                // is set on the owning object.
                token.ThrowIfCancellationRequested();

                object value = await ReadValueAsync(records[index].Offset, itemType, records[index].Delay, token).ConfigureAwait(false);
                values.SetValue(value, index);

                //Get the id of the loaded object
                PropertyInfo idProperty = ReflectionCache.GetIdentityProperty(itemType);
                // The identity value is converted to long whatever its declared numeric type, so
                // every queued entry carries a long id.
                long id = Convert.ToInt64(idProperty.GetValue(value, null));

                // Each element is queued with its own type and id so its members load in a later
                // pass.
                MemberDescriptor entry = new MemberDescriptor();
                entry.Instance = value;
                entry.RecordType = itemType;
                entry.RecordId = id;
                queue.Enqueue(entry);
            }

            //Set the array on the owning object
            if (descriptor.Field != null)
                descriptor.Field.SetValue(descriptor.Instance, values);
            else if (descriptor.Property != null)
                descriptor.Property.SetValue(descriptor.Instance, values, null);
        }
    }
}

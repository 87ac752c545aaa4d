using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Queues an object, or each item of an array or list, for loading
        /// </summary>
        /// <param name="queue">The queue that receives the items</param>
        /// <param name="objectToLoad">The object, array or list to load</param>
        /// <param name="objectType">The type of a single object</param>
        /// <param name="relationship">The relationship to the parent</param>
        /// <param name="propertyType">The type of the parent property</param>
        /// <param name="parentId">The parent value</param>
        private async Task BeginLoadingController(Queue<ColumnMapping> queue, object objectToLoad, Type objectType, Relationship relationship, Type propertyType, object parentId)
        {
            // A null child queues nothing.
            if (objectToLoad == null)
                return;

            // Arrays are tested before IList because arrays also implement IList; unlike lists,
            // their element type is not registered here.
            if (objectToLoad is Array)
            {
                Array childArray = (Array)objectToLoad;

                //Get the child type in the array
                Type childType = childArray.GetType().GetElementType();

                // Each element becomes its own nullable mapping that carries the parent value as
                // its default, so null elements are queued as well.
                foreach (object item in childArray)
                {
                    ColumnMapping mapping = new ColumnMapping();
                    mapping.Value = item;
                    mapping.DataType = childType;
                    mapping.Relation = relationship;
                    mapping.TargetType = propertyType;
                    mapping.Default = parentId;
                    mapping.IsNullable = true;
                    queue.Enqueue(mapping);
                }
            }
            else if (objectToLoad is IList)
            {
                IList childList = (IList)objectToLoad;
                Type listType = childList.GetType();

                //Get the child type in the list
                Type childType = MetadataCache.GetGenericElementType(listType);

                // The element type must be in the type catalogue before any item of the list is
                // queued, so registration is awaited first; this happens even for an empty list.
                await CreateTableAsync(childType).ConfigureAwait(false);

                foreach (object item in childList)
                {
                    ColumnMapping mapping = new ColumnMapping();
                    mapping.Value = item;
                    mapping.DataType = childType;
                    mapping.Relation = relationship;
                    mapping.TargetType = propertyType;
                    mapping.Default = parentId;
                    mapping.IsNullable = true;
                    queue.Enqueue(mapping);
                }                
            }
            else
            {
                // A single reference keeps the type passed by the caller instead of one read from
                // the value.
                ColumnMapping mapping = new ColumnMapping();
                mapping.Value = objectToLoad;
                mapping.DataType = objectType;
                mapping.Relation = relationship;
                mapping.TargetType = propertyType;
                mapping.Default = parentId;
                mapping.IsNullable = true;
                queue.Enqueue(mapping);
            }
        }

        /// <summary>
        /// Finds an existing type index or creates a new one
        /// </summary>
        /// <param name="objectType">The type to register</param>
        private async Task CreateTableAsync(Type objectType)
        {
            //Only create the table name if it does not exist
            if (!databaseContext.ColumnOffsets.ContainsKey(objectType))
            {
                // New indexes continue after the highest one in use, starting at 1 for an empty
                // catalogue; with indexes 1, 2 and 5 taken the next is 6.
                int index = databaseContext.ColumnOffsets.Values.Any() ? databaseContext.ColumnOffsets.Values.Max() : 0;
                databaseContext.ColumnOffsets.Add(objectType, index + 1);

                // A new catalogue entry is saved right away rather than waiting for a later write.
                await SaveAsync(false).ConfigureAwait(false);
            }
        }
    }
}

using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.Serialization;
using TortaliaSoftware.Indexing;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Gets the current length of the database file
        /// </summary>
        private long GetStorageLength()
        {
            return fileStream.Length;
        }

        /// <summary>
        /// Determine if the database is empty
        /// </summary>
        private bool IsEmpty()
        {
            // The database is empty only when free slots, offset lists, items and index maps are
            // all empty; the first non-empty one ends the check.
            if (freeSlots.Count != 0)
            {
                return false;
            }

            if (core.OffsetLists.Count != 0)
            {
                return false;
            }

            if (core.Items.Count != 0)
            {
                return false;
            }

            return indexMaps.Count == 0;
        }

        /// <summary>
        /// Gets the table from the id
        /// </summary>
        private Type GetTypeById(int id)
        {
            // A linear scan over every type; null when no type has this id, and the first match in
            // enumeration order when several do.
            var pair = core.TypeIds.Where(e => e.Value.Equals(id));

            var returnVal = pair.Select(kvp => kvp.Key);

            return returnVal.FirstOrDefault();
        }

        /// <summary>
        /// Returns all of the child ids for a parent id
        /// </summary>
        /// <param name="parentId">The parent to get the child if from</param>
        private List<int> CollectChildIds(int parentId)
        {
            List<int> returnVal = new List<int>();
            Queue<int> q = new Queue<int>();
            q.Enqueue(parentId);

            //Breadth first search
            while (q.Count > 0)
            {
                int currentTableId = q.Dequeue();

                // Unlike EnumerateChildIds, this scans every entry and collects each key whose
                // list contains the current id, so the walk follows the links from list values to
                // keys. An id reached by more than one path is added once per path.
                foreach (var child in childrenByParent)
                {
                    //Node
                    if (child.Value.Contains(currentTableId))
                    {
                        returnVal.Add(child.Key);
                        q.Enqueue(child.Key);
                    }
                }
            }

            return returnVal;
        }

        //Returns all descendant child ids of the specified parentid
        private IEnumerable<int> EnumerateChildIds(int parentId)
        {
            // The starting id is never included; an id with no entry gives an empty list. Results
            // come in breadth-first order.
            List<int> returnVal = new List<int>();
            Queue<int> q = new Queue<int>();
            q.Enqueue(parentId);

            while (q.Count > 0)
            {
                int currentTableId = q.Dequeue();

                if (childrenByParent.ContainsKey(currentTableId))
                {
                    foreach (int childId in childrenByParent[currentTableId])
                    {
                        returnVal.Add(childId);
                        q.Enqueue(childId);
                    }
                }
            }

            return returnVal;
        }

        /// <summary>
        /// Does this id exist in the tree, either as a parent or as a child
        /// </summary>
        /// <param name="id">The id to check</param>
        private bool HasNode(int id)
        {
            if (childrenByParent.ContainsKey(id))
            {
                return true;
            }

            // Keys are checked first because that lookup is cheap; only then is every child list
            // scanned.
            return childrenByParent.Values.Any(arr1 => arr1.Contains(id));
        }

        /// <summary>
        /// Walks the matching records and their related records and returns true when one of them is already recorded
        /// </summary>
        /// <param name="key">The key to match</param>
        /// <param name="offset">The offset to match</param>
        /// <param name="records">The records to search</param>
        private bool TryAddRecords(int key, long offset, IEnumerable<DataRecord> records)
        {
            // The walk starts only from records whose key and offset both match; with no such
            // record the loop never runs and the result is false.
            RecordKeyFilter keyFilter = new RecordKeyFilter { expectedKey = key, expectedOffset = offset };

            Queue<DataRecord> queue = new Queue<DataRecord>(records.Where(keyFilter.MatchesRecord));

            while (queue.Count != 0)
            {
                ItemMatchFilter itemFilter = new ItemMatchFilter { keyFilter = keyFilter, expectedRecord = queue.Dequeue() };

                // A record counts as already recorded when its Version() keys an offset list that
                // contains its Timestamp(); the first such record ends the walk with true.
                if (core.OffsetLists.ContainsKey(itemFilter.expectedRecord.Version()))
                {
                    var offsets = core.OffsetLists[itemFilter.expectedRecord.Version()];

                    if (offsets.Contains(itemFilter.expectedRecord.Timestamp()))
                    {
                        return true;
                    }
                }

                // Related records are found by scanning the whole input again for each dequeued
                // record, so a record can be queued more than once.
                foreach (DataRecord record in records.Where(itemFilter.MatchesRecordId))
                {
                    queue.Enqueue(record);
                }
            }

            return false;
        }

        /// <summary>
        /// Records the position of an object in a table
        /// </summary>
        /// <param name="tableId">The table id</param>
        /// <param name="id">The object id</param>
        /// <param name="position">The position in the stream</param>
        private void SetValue2(int tableId, long id, long position)
        {
            if (!core.NestedOffsets.ContainsKey(tableId))
            {
                // The inner map for a table is created on first use.
                core.NestedOffsets.Add(tableId, new Dictionary<long, long>());
            }

            // Dictionary.Add throws ArgumentException if this id is already recorded for the
            // table, so a position cannot be silently overwritten.
            core.NestedOffsets[tableId].Add(id, position);
        }

        /// <summary>
        /// Gets the position of an object in a table, or null when it is not recorded
        /// </summary>
        /// <param name="tableId">The table id</param>
        /// <param name="id">The object id</param>
        private long? GetValue(int tableId, long id)
        {
            if (!core.NestedOffsets.ContainsKey(tableId))
            {
                // Null rather than 0 separates an unrecorded object from one stored at position 0.
                return null;
            }

            if (!core.NestedOffsets[tableId].ContainsKey(id))
            {
                return null;
            }

            return core.NestedOffsets[tableId][id];
        }

        /// <summary>
        /// Is the value recorded in any table
        /// </summary>
        /// <param name="value">The value to look for</param>
        private bool ContainsValue(long value)
        {
            ValueFilter filter = new ValueFilter { Value = value };

            // Every table's map is scanned, so the cost grows with the total number of recorded
            // positions.
            return core.NestedOffsets.Values.Any(filter.ContainsValueIn);
        }

        /// <summary>
        /// Removes an object from the table.
        /// </summary>
        /// <param name="tableId">The table id to delete from</param>
        /// <param name="id">The object id</param>
        private void RemoveValue(int tableId, long id)
        {
            // Removing an unknown table or id does nothing. A table's map stays in place even
            // after its last entry is removed.
            if (!core.NestedOffsets.ContainsKey(tableId))
            {
                return;
            }

            if (!core.NestedOffsets[tableId].ContainsKey(id))
            {
                return;
            }

            core.NestedOffsets[tableId].Remove(id);
        }
        #endregion
    }
}

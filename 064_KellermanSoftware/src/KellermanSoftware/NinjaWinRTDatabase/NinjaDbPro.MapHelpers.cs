using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Exceptions;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// A NoSQL database for Windows Phone 8
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region "Private"
        /// <summary>
        /// Returns true when there are no pending pages, row offsets, message catalogs or index entries
        /// </summary>
        private bool IsEmpty()
        {
            // All four collections must be empty. The first one that is not returns false without
            // checking the rest.
            if (pendingPages.Count != 0)
                return false;

            if (databaseContext.RowOffsets.Count != 0)
                return false;

            if (messageCatalogs.Count != 0)
                return false;

            return indexEntries.Count == 0;
        }

        /// <summary>
        /// Get the type associated with a serializable index
        /// </summary>
        /// <param name="serableIndex">A serialized type</param>
        /// <returns>The type registered with that index</returns>
        private Type FindTypeById(int serableIndex)
        {
            var results =
                from item in databaseContext.ColumnOffsets
                where item.Value == serableIndex
                select item.Key;

            // FirstOrDefault gives null when no type has this index, and the first match in
            // enumeration order when several do.
            return results.FirstOrDefault();
        }

        /// <summary>
        /// Returns every key of the index map whose list leads, directly or indirectly, to the given key
        /// </summary>
        /// <param name="blockIndex">The key to start from</param>
        /// <returns>The keys found</returns>
        private List<int> CollectReachableKeys(int blockIndex)
        {
            List<int> freeBlockCluster;
            Queue<int> queue;

            freeBlockCluster = new List<int>();

            queue = new Queue<int>();
            // The search goes upward. Each round finds the keys whose list contains the current
            // key. A key reached along several paths is added once per path, so the result can
            // hold duplicates.
            queue.Enqueue(blockIndex);
            while (queue.Count > 0)
            {
                int index = queue.Dequeue();
                foreach (var kvp in databaseContext.IndexMap)
                {
                    if (kvp.Value.Contains(index))
                    {
                        freeBlockCluster.Add(kvp.Key);
                        queue.Enqueue(kvp.Key);
                    }
                }
            }

            return freeBlockCluster;
        }

        /// <summary>
        /// Returns the keys that are nested under a root key of the index map
        /// </summary>
        /// <param name="blockIndex">The root key</param>
        /// <returns>The list of nested keys</returns>
        private IEnumerable<int> EnumerateLinkedKeys(int blockIndex)
        {
            List<int> indexes;
            Queue<int> queue;

            indexes = new List<int>();

            queue = new Queue<int>();
            // The search goes downward from the root, breadth first, and returns the listed keys
            // but not the root itself.
            queue.Enqueue(blockIndex);
            while (queue.Count > 0)
            {

                int index = queue.Dequeue();
                // Keys with no entry of their own are leaves and add nothing more.
                if (!databaseContext.IndexMap.ContainsKey(index)) continue;
                foreach (var temp in databaseContext.IndexMap[index])
                {
                    indexes.Add(temp);
                    queue.Enqueue(temp);
                }

            }

            return indexes;
        }


        /// <summary>
        /// Check if a key is a root of the index map or is listed under one
        /// </summary>
        /// <param name="blockIndex">The key to check for</param>
        /// <returns>True if found</returns>
        private bool IsReferenced(int blockIndex)
        {
            if (databaseContext.IndexMap.ContainsKey(blockIndex))
                return true;

            // The list holding the key is selected only for Any(), so this checks presence in any
            // list.
            return (from current in databaseContext.IndexMap.Values from value in current where value == blockIndex select current).Any();
        }

        /// <summary>
        /// Walks the matching record keys and returns true when one of them is found in the row offsets
        /// </summary>
        /// <param name="offset">The offset to match</param>
        /// <param name="key">The key to match</param>
        /// <param name="records">The record keys to walk</param>
        private bool HasCoveringPath(int offset, long key, IEnumerable<RecordKey> records)
        {

            // Only records accepted by the offset/key filter start the walk. Later records are
            // reached through the matcher built from the header just dequeued.
            var queue = new Queue<RecordKey>(records.Where(r => r.GetRank() == offset && r.GetOffset() == key));

            while (queue.Count != 0)
            {
                RecordKey header = queue.Dequeue();

                // The walk succeeds as soon as one header's key value is listed under its key id
                // in the row offsets.
                if (databaseContext.RowOffsets.ContainsKey(header.GetKeyId()))
                {
                    var values = databaseContext.RowOffsets[header.GetKeyId()];
                    if (values.Contains(header.GetKeyValue()))
                        return true;
                }

                foreach (RecordKey next in records.Where(r => r.GetRank() == header.GetKeyId() && r.GetOffset() == header.GetKeyValue()))
                    queue.Enqueue(next);
            }

            return false;
        }

        /// <summary>
        /// Add a value to the nested offsets, creating the group when needed
        /// </summary>
        private void AddValue(int group, long key, long value)
        {
            if (!nestedOffsets.ContainsKey(group))
                nestedOffsets.Add(group, new Dictionary<long, long>());

            // Dictionary.Add throws ArgumentException if the key is already in this group, so a
            // key can be added only once per group.
            nestedOffsets[group].Add(key, value);
        }

        /// <summary>
        /// Returns the value stored in the nested offsets, or null when there is none
        /// </summary>
        private long? FindValue(int group, long key)
        {
            // Both lookups are checked, so a missing group or a missing key gives null instead of
            // throwing KeyNotFoundException.
            if (nestedOffsets.ContainsKey(group) && nestedOffsets[group].ContainsKey(key))
                return nestedOffsets[group][key];

            return null;
        }

        /// <summary>
        /// Returns true if any group of the nested offsets matches the value
        /// </summary>
        private bool ContainsValue(long value)
        {

            // The result is true as soon as one group passes the filter, and false when there are
            // no groups.
            return nestedOffsets.Values.Any(group => group.ContainsValue(value));
        }

        /// <summary>
        /// Remove a value from the nested offsets if it is there
        /// </summary>
        private void RemoveValue(int group, long key)
        {
            // Removing a key or group that is not present does nothing, and an emptied group stays
            // in the map.
            if (nestedOffsets.ContainsKey(group) && nestedOffsets[group].ContainsKey(key))
                nestedOffsets[group].Remove(key);
        }

        /// <summary>
        /// Merge a free interval with the free intervals directly before and after it
        /// </summary>
        /// <param name="interval">The interval to merge</param>
        private void MergeInterval(FileSpan interval)
        {
            // A free region ends exactly where this interval starts, and the next one starts
            // exactly at Id + Priority. For example, interval 100 with length 20 looks for a free
            // region ending at 100 and one starting at 120.
            var previous = databaseContext.Writer.FindByIdPriority(FieldType.Free, interval.Id);
            var next = databaseContext.Writer.Find(FieldType.Free, interval.Id + interval.Priority);

            // With free regions 80 (length 20) and 120 (length 10) on either side, this makes a
            // single free region at 80 with length 50.
            if (previous != null && next != null)
            {
                databaseContext.Writer.Remove(previous);
                databaseContext.Writer.Remove(next);
                databaseContext.Writer.Add2(new FileSpan(FieldType.Free, previous.Id, previous.Priority + interval.Priority + next.Priority));
            }
            else if (previous != null)
            {
                databaseContext.Writer.Remove(previous);
                databaseContext.Writer.Add2(new FileSpan(FieldType.Free, previous.Id, previous.Priority + interval.Priority));
            }
            else if (next != null)
            {
                databaseContext.Writer.Remove(next);
                databaseContext.Writer.Add2(new FileSpan(FieldType.Free, interval.Id, interval.Priority + next.Priority));
            }
            else
            {
                databaseContext.Writer.Add2(new FileSpan(FieldType.Free, interval.Id, interval.Priority));
            }

            // The interval is removed only after the merged free region has been added. When
            // nothing borders it, it is still re-added as a Free entry of the same start and
            // length.
            databaseContext.Writer.Remove(interval);
        }

        /// <summary>
        /// Returns all allocated intervals
        /// </summary>
        private List<FileSpan> GetAllIntervals()
        {
            // Only Allocated entries are returned, and Free regions are left out.
            return databaseContext.Writer.GetAllForKey(FieldType.Allocated);
        }

        /// <summary>
        /// Write the database file version to the stream
        /// </summary>
        private Task WriteDataFileVersionAsync(IStorageStream stream)
        {
            // This writes the version exactly as WriteHeaderAsync does.
            return StreamWriter.WriteDecimalAsync(stream, DatabaseFileVersion);
        }

        /// <summary>
        /// Write the database file version to the stream
        /// </summary>
        private Task WriteHeaderAsync(IStorageStream stream)
        {
            return StreamWriter.WriteDecimalAsync(stream, DatabaseFileVersion);
        }

        /// <summary>
        /// Write the state byte at position 8 of the stream
        /// </summary>
        private Task WriteStateAsync(IStorageStream stream)
        {
            // The cast keeps only the low 8 bits of State, so values above 255 wrap. Byte 8 is a
            // fixed header position.
            return StreamWriter.SeekAndWriteByteAsync(stream, 8, (byte)databaseContext.State);
        }

        /// <summary>
        /// Write the flags byte at position 9 of the stream
        /// </summary>
        private Task WriteFlagsAsync(IStorageStream stream)
        {
            // Byte 9 sits right after the state byte, and the cast keeps only the low 8 bits.
            return StreamWriter.SeekAndWriteByteAsync(stream, 9, (byte)dataWriter);
        }
        #endregion
    }
}

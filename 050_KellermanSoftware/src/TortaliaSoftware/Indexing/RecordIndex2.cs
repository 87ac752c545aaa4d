using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Reflection;
using System.Security;

namespace TortaliaSoftware.Indexing
{
    /// <summary>
    /// Inmemory storage for table storage.
    /// </summary>
    [SuppressMessage("ReSharper", "LoopCanBePartlyConvertedToQuery")]
    [SuppressMessage("ReSharper", "ForCanBeConvertedToForeach")]
    internal sealed class RecordIndex2
    {
        /// <summary>
        /// The table data record information
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, Bounds>> _tableData = new Dictionary<int, Dictionary<long, Bounds>>();

        /// <summary>
        /// The table definition records
        /// </summary>
        private readonly List<NodeEntry> _tableDefinitions = new List<NodeEntry>();

        /// <summary>
        /// Adds or replaces the bounds of an item in a table
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="storageIndex">The storage index.</param>
        /// <param name="length">The length.</param>
        public void SetBounds(int tableId, long itemId, long storageIndex, long length)
        {      
            // A table's row map is created on first use. It is never removed, even when its last
            // row is removed.
            if (!_tableData.ContainsKey(tableId))
                _tableData.Add(tableId, new Dictionary<long, Bounds>());

            // Writing to an existing item replaces its bounds object. An earlier SetSecondValue on
            // that item is overwritten.
            if (_tableData[tableId].ContainsKey(itemId))
                _tableData[tableId][itemId] = new Bounds(storageIndex, length);
            else 
                    _tableData[tableId].Add(itemId, new Bounds(storageIndex, length));
        }

        /// <summary>
        /// Adds a table definition, or updates the matching one.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <param name="tableIndex">Index of the table.</param>
        public void AddOrUpdateCell(DataRecord record, long tableIndex)
        {
            // The match is by value on Version, Count, Timestamp and Delay, not by reference.
            // SingleOrDefault throws if two stored definitions share all four, so this method is
            // what keeps that combination unique.
            NodeEntry tabledef = _tableDefinitions.Where(t => t.GetTarget().Version == record.Version
                                                             && t.GetTarget().Count == record.Count
                                                             && t.GetTarget().Timestamp == record.Timestamp
                                                             && t.GetTarget().Delay == record.Delay).SingleOrDefault();

            if (tabledef == null)
            {
                // A new definition keeps a reference to the caller's record. Later changes made
                // through the caller's instance show up here.
                _tableDefinitions.Add(new NodeEntry(record, tableIndex));
                return;
            }

            // The stored record is updated in place, and only Period and Offset are copied from
            // the incoming one. The four match fields already agree, so the caller's instance is
            // never stored in this case.
            tabledef.GetTarget().Period = record.Period;
            tabledef.GetTarget().Offset = record.Offset;
            // The definition's position is replaced, not shifted, so a definition rewritten
            // elsewhere in storage points at its new place.
            tabledef.SetOffset(tableIndex);
        }

        /// <summary>
        /// Removes the specified table identifier record from table data
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        public void RemoveBounds(int tableId, long itemId)
        {
            if (_tableData.ContainsKey(tableId))
            {
                // Removing an unknown item or table does nothing and raises no error.
                _tableData[tableId].Remove(itemId);
            }
        }

        /// <summary>
        /// Clears all the table definitions.
        /// </summary>
        public void ClearCells()
        {
            // Only definitions are cleared. Row positions in _tableData are left untouched.
            _tableDefinitions.Clear();
        }

        /// <summary>
        /// Gets all the itemIds for a specific table.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <returns>List of itemIds in the table</returns>
        public List<long> GetKeys(int tableId)
        {
            // A new list is built on every call, so callers may change it freely. An unknown table
            // gives an empty list, never null.
            var returnValue = new List<long>();

            if (_tableData.ContainsKey(tableId))
            {
                foreach (long itemId in _tableData[tableId].Keys)
                {
                    returnValue.Add(itemId);
                }
            }

            return returnValue;
        }        

        /// <summary>
        /// Gets the second value of a specific row.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns></returns>
        public long? GetSecondValue(int tableId, long itemId)
        {
            if (_tableData.ContainsKey(tableId))
            {
                if (_tableData[tableId].ContainsKey(itemId))
                {
                    return _tableData[tableId][itemId].SecondValue;
                }
            }

            // Null means the table or row is absent. A stored zero is returned as zero, so callers
            // can tell the two apart.
            return null;
        }

        /// <summary>
        /// Gets the first value of a specific row.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <returns></returns>
        public long? GetFirstValue(int tableId, long itemId)
        {
            if (_tableData.ContainsKey(tableId))
            {
                if (_tableData[tableId].ContainsKey(itemId))
                {
                    return _tableData[tableId][itemId].FirstValue;
                }
            }

            // As in GetSecondValue, null means the row is absent, not position zero.
            return null;
        }

        /// <summary>
        /// Gets a logical list of all records, sorted.
        /// </summary>
        /// <param name="tableId">The table identifier, or null for all tables.</param>
        /// <returns></returns>
        public List<StringDecoder> GetRecords(int? tableId)
        {
            var returnValue = new List<StringDecoder>();

            if (tableId != null)
            {
                // An unknown table gives an empty list rather than an error.
                if (_tableData.ContainsKey(tableId.Value))
                    GetRecords(tableId.Value, _tableData[tableId.Value], returnValue);
            }
            else
            {
                // A null tableId collects rows from every table.
                foreach (KeyValuePair<int, Dictionary<long, Bounds>> kvp in _tableData)
                {
                    GetRecords(kvp.Key, kvp.Value, returnValue);
                }
            }

            // Rows from every table are merged, then ordered by GetLimit. Call order and
            // dictionary order have no effect on the result.
            List<StringDecoder> sort = returnValue.OrderBy(x => x.GetLimit()).ToList();
            return sort;
        }

        /// <summary>
        /// Sets the second value of a specific row.
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemId">The item identifier.</param>
        /// <param name="value">The value.</param>
        public void SetSecondValue(int tableId, long itemId, long value)
        {
            if (_tableData.ContainsKey(tableId))
            {
                if (_tableData[tableId].ContainsKey(itemId))
                {
                    // Nothing is stored if the row is absent. This never creates a row, unlike
                    // SetBounds.
                    _tableData[tableId][itemId].SecondValue = value;
                }
            }
        }

        /// <summary>
        /// Gets all table definitions.
        /// </summary>
        /// <returns></returns>
        public IEnumerable<NodeEntry> GetCells()
        {
            // The live list is returned, not a copy. Adding or clearing definitions while a caller
            // enumerates it makes List throw InvalidOperationException.
            return _tableDefinitions;
        }

        /// <summary>
        /// Gets the offset of the table definition that holds a specific record.
        /// </summary>
        /// <param name="record">The record.</param>
        /// <returns></returns>
        public long? FindCellValue(DataRecord record)
        {
            // Unlike AddOrUpdateCell, this matches by reference. A record equal in every field but
            // a different instance gives null. After an update, only the instance first passed to
            // AddOrUpdateCell is found.
            NodeEntry tabledef = _tableDefinitions.Where(t => (object)t.GetTarget() == (object)record).SingleOrDefault();

            if (tabledef != null)
                return tabledef.GetOffset();

            return null;
        }

        /// <summary>
        /// Shifts all stored positions by an offset.
        /// </summary>
        /// <param name="offsetValue">The offset value.</param>
        public void ShiftValues(long offsetValue)
        {
            foreach (Dictionary<long, Bounds> items in _tableData.Values)
            {
                foreach (Bounds bounds in items.Values)
                {
                    // Only the start position moves and the length stays. For example, bounds
                    // (100, 20) shifted by -30 become (70, 20). A negative offset larger than a
                    // start gives a negative position, which is not checked.
                    bounds.FirstValue = bounds.FirstValue + offsetValue;
                }
            }

            // Definition positions move by the same offset as row positions, so both stay
            // consistent after the storage contents move.
            foreach (NodeEntry entry in _tableDefinitions)
            {
                // If two callers shift at once, the read then write here is not atomic and can
                // lose an update.
                entry.SetOffset(entry.GetOffset() + offsetValue);
            }
        }

        /// <summary>
        /// Adds the records of a single table to the list
        /// </summary>
        /// <param name="tableId">The table identifier.</param>
        /// <param name="itemIds">The items of the table.</param>
        /// <param name="returnValue">The return value.</param>
        private static void GetRecords(int tableId, Dictionary<long, Bounds> itemIds, List<StringDecoder> returnValue)
        {            
            foreach (KeyValuePair<long, Bounds> itemId in itemIds)
            {
                // Each entry carries the table id, the item id and the storage position.
                returnValue.Add(new StringDecoder(tableId, itemId.Key, itemId.Value.FirstValue));
            }
        }

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static byte[] DecryptPayload<T, U>(T encryptor, byte[] bytes, U password, int i, short s) where T : TortaliaSoftware.SerializationWinRT.Encryptor where U : class
        {
            if ((i ^ s) != 13)
                return null;

            return encryptor.DecryptBytes(bytes, (string)(object)password);
        }   

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static string GetNamespaceName<T>(T type, short i, short s) where T : Type
        {
            if ((i ^ s) != 27)
                return null;

            return type.Namespace;
        }

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static DateTime ToDateTime<T>(T val, int i, int s)
        {
            if ((s ^ i) != 90)
                return new DateTime();

            return Convert.ToDateTime(val);
        }

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static bool IsEnumType<T>(T typeInfo, int i, char c) where T : TypeInfo
        {
            if ((i ^ c) != 95)
                return false;

            return typeInfo.IsEnum;
        }

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static byte[] ToBytes(int val, short s, char c)
        {
            if ((c ^ s) != 32)
                return null;

            return BitConverter.GetBytes(val);
        }

        [SuppressMessage("Microsoft.Security", "CA2103:ReviewImperativeSecurity")]
        [SecuritySafeCritical]
        internal static void SetFieldValue<T, U, V>(V info, U objToUpdate, T val, short s, char c) where V : FieldInfo
        {
            if ((s ^ c) != 126)
                return;

            info.SetValue(objToUpdate, val);
        }

        /// <summary>
        /// Two values stored for a row
        /// </summary>
        private sealed class Bounds
        {
            private StringDecoder.LongPair _pair;

            public Bounds(long firstValue, long secondValue)
            {
                // Both values go through the properties into _pair, so the pair is the only place
                // they live.
                FirstValue = firstValue;
                SecondValue = secondValue;
            }

            public long FirstValue
            {
                get { return _pair.First; }
                set { _pair.First = value; }
            }

            public long SecondValue
            {
                get { return _pair.Second; }
                set { _pair.Second = value; }
            }
        }
    }
}

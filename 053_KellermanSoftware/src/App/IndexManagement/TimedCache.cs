#region Using

using System;
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;

#endregion

namespace App.IndexManagement
{
    /// <summary>
    /// Maintains the list of all records existing in the database for rollback purposes
    /// </summary>
    internal sealed class TimedCache
    {

        /// <summary>
        /// Key - TableID, Value (Key - RowID,  Value - record positions) 
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, Slot>> _insertHistory =
            new Dictionary<int, Dictionary<long, Slot>>();


        private readonly List<ValueCell> _currentState = new List<ValueCell>();

        /// <summary>
        /// Adds an insert to the list (report)
        /// </summary>
        /// <param name="tableId">Table ID</param>
        /// <param name="rowId">Row ID</param>
        /// <param name="startSize">Start size</param>
        /// <param name="endSize">End size</param>
        public void Store(int tableId, long rowId, long startSize, long endSize)
        {
            //See if the table id is in the dictionary
            if (!_insertHistory.ContainsKey(tableId))
            {
                // The inner dictionary for a table is created on the first store and is not
                // removed when its last row is removed.
                _insertHistory.Add(tableId, new Dictionary<long, Slot>());
            }

            //See if the row id for this table is in the dictionary
            if (_insertHistory[tableId].ContainsKey(rowId))
            {
                // Storing a row that is already present replaces both of its values instead of
                // keeping the earlier ones.
                _insertHistory[tableId][rowId] = new Slot(startSize, endSize);
            }
            else
            {
                _insertHistory[tableId].Add(rowId, new Slot(startSize, endSize));
            }
        }

        /// <summary>
        /// Binds a storage layout to a position
        /// </summary>
        /// <param name="layout">Layout</param>
        /// <param name="startPosition">Pos</param>
        public void Bind(StorageLayout layout, long startPosition)
        {
            // Layouts are matched by width, height, origin and size, not by reference. A new
            // layout instance with equal dimensions reuses the existing cell. SingleOrDefault
            // throws if more than one cell matches.
            ValueCell tempCell = (from x in _currentState
                                  where x.GetRecord().GetWidth() == layout.GetWidth()
                                        && x.GetRecord().GetHeight() == layout.GetHeight()
                                        && x.GetRecord().GetOrigin() == layout.GetOrigin()
                                        && x.GetRecord().GetSize() == layout.GetSize()
                                  select x).SingleOrDefault();

            if (tempCell == null)
            {
                _currentState.Add(new ValueCell(layout, startPosition));
            }
            else
            {
                // Capacity and reserve are taken from the new layout, but the cell keeps its
                // original layout object.
                tempCell.GetRecord().SetCapacity(layout.GetCapacity());
                tempCell.GetRecord().SetReserve(layout.GetReserve());
                tempCell.SetSize(startPosition);
            }
        }

        /// <summary>
        /// Remove a row from the history of a given table
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="rowId"></param>
        public void Remove2(int tableId, long rowId)
        {
            if (_insertHistory.ContainsKey(tableId))
            {
                // Removing a row that is not present does nothing, and an unknown table is
                // skipped, so this never throws for missing keys.
                _insertHistory[tableId].Remove(rowId);
            }
        }

        /// <summary>
        /// Clear all bound layouts
        /// </summary>
        public void ClearBindings()
        {
            _currentState.Clear();
        }

        /// <summary>
        /// Get all row IDs added to history for a given table
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public List<long> GetKeys(int tableId)
        {
            List<long> list = new List<long>();

            // An unknown table gives an empty list rather than null.
            if (_insertHistory.ContainsKey(tableId))
            {
                foreach (long key in _insertHistory[tableId].Keys)
                {
                    list.Add(key);
                }
            }

            return list;
        }

        /// <summary>
        /// Gets the end size stored for a given row
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="rowId"></param>
        /// <returns></returns>
        public long? GetFirst(int tableId, long rowId)
        {
            // Null means either the table or the row is unknown.
            long? size = null;

            if (_insertHistory.ContainsKey(tableId) && _insertHistory[tableId].ContainsKey(rowId))
            {
                // The value returned here is the slot's second value, which is the endSize given
                // to Store.
                size = _insertHistory[tableId][rowId].Second;
            }

            return size;
        }

        /// <summary>
        /// Gets the start size stored for a given row
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="rowId"></param>
        /// <returns></returns>
        public long? GetSecond(int tableId, long rowId)
        {
            long? size = null;

            if (_insertHistory.ContainsKey(tableId) && _insertHistory[tableId].ContainsKey(rowId))
            {
                // The value returned here is the slot's first value, which is the startSize given
                // to Store and the only value Shift adjusts.
                size = _insertHistory[tableId][rowId].First;
            }

            return size;
        }

        /// <summary>
        /// Get all rows in a given table, or in all tables, ordered by position
        /// </summary>
        /// <param name="tableId"></param>
        /// <returns></returns>
        public List<StringDecoder> GetItems(int? tableId)
        {
            List<StringDecoder> list = new List<StringDecoder>();

            if (tableId.HasValue)
            {
                if (_insertHistory.ContainsKey(tableId.Value))
                {
                    GetRows(tableId.Value, _insertHistory[tableId.Value], list);
                }
            }
            else
            {
                foreach (KeyValuePair<int, Dictionary<long, Slot>> history in _insertHistory)
                {
                    GetRows(history.Key, history.Value, list);
                }
            }

            // Ordering happens after all tables are gathered, so rows from several tables come
            // back mixed together in file order rather than grouped by table.
            return list.OrderBy(x => x.GetPosition()).ToList();
        }

        /// <summary>
        /// Sets the end size stored for a given row
        /// </summary>
        /// <param name="tableId"></param>
        /// <param name="rowId"></param>
        /// <param name="size"></param>
        public void SetSecond(int tableId, long rowId, long size)
        {
            if (_insertHistory.ContainsKey(tableId) && _insertHistory[tableId].ContainsKey(rowId))
            {
                // A row that is not present is silently ignored. This does not add a slot.
                _insertHistory[tableId][rowId].Second = size;
            }
        }

        /// <summary>
        /// Get all bound layouts
        /// </summary>
        /// <returns></returns>
        public IEnumerable<ValueCell> GetBindings()
        {
            // The live list is returned, so callers see later binds and clears, and changing the
            // list during enumeration throws.
            return _currentState;
        }

        /// <summary>
        /// Gets the position bound to the given layout instance
        /// </summary>
        /// <param name="layout"></param>
        /// <returns></returns>
        public long? GetBoundTime(StorageLayout layout)
        {
            // Unlike Bind, this lookup matches the exact layout instance. An equal but separate
            // layout returns null even when Bind found a match for it.
            ValueCell cell = (from x in _currentState
                              where ReferenceEquals(x.GetRecord(), layout)
                              select x).SingleOrDefault();

            if (cell != null)
            {
                return cell.GetSize();
            }

            return null;
        }

        /// <summary>
        /// Used to adjust the tables record positions stored in the history table
        /// </summary>
        /// <param name="adjustOffset"></param>
        public void Shift(long adjustOffset)
        {
            //Adjust the history
            foreach (Dictionary<long, Slot> l in _insertHistory.Values)
            {
                foreach (Slot slot in l.Values)
                {
                    // Only the first value of each slot moves, so the second value passed to Store
                    // or SetSecond keeps its stored number. Example: first 100 and offset -20 give
                    // 80, while a second of 150 stays 150.
                    slot.First = slot.First + adjustOffset;
                }
            }

            //Adjust the current state
            foreach (ValueCell cell in _currentState)
            {
                // Bound positions shift by the same offset as the history, so after a move both
                // still refer to the same places in the file.
                cell.SetSize(cell.GetSize() + adjustOffset);
            }
        }

        private static void GetRows(int tableId, Dictionary<long, Slot> value, List<StringDecoder> list)
        {
            foreach (KeyValuePair<long, Slot> row in value)
            {
                // The listed position is the slot's second value, which Shift never changes.
                list.Add(new StringDecoder(tableId, row.Key, row.Value.Second));
            }
        }

        /// <summary>
        /// The slot is a mutable class shared through the dictionary, so the changes made by Shift
        /// and SetSecond are made in place.
        /// </summary>
        private sealed class Slot
        {
            public Slot(long first, long second)
            {
                First = first;
                Second = second;
            }

            public long First { get; set; }

            public long Second { get; set; }
        }

        internal sealed class ColumnInfo
        {
            internal byte[] Payload;
            internal object Value;
            internal Type ValueType;
            internal long Offset;
            internal Relationship? Relation;
            internal object Owner;
            internal long Length;
        }
    } //End class TimedCache
}

/*
 * Keeps an in-memory index of records grouped by table, where each key maps to a mutable pair of
 * long values, plus a list of slots that each tie a column layout to a long value. Store, Remove2
 * and UpdateSecond edit the pairs, while GetKeys and the Find methods read them. GetReadings
 * flattens the pairs into BlockInfo entries sorted by position. Assign and FindValue manage the
 * slots, matching by layout fields and by reference respectively. Shift moves every pair's first
 * value and every slot value by the same delta.
 */
namespace Caching.Internal
{
    using TortaliaSoftware.NinjaDatabasePro;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.CompilerServices;

    internal sealed class RecordIndex
    {
        /// <summary>
        /// Outer key is the table, inner key the record key; an inner dictionary is created on the
        /// first Store for its table and stays even after Remove2 empties it.
        /// </summary>
        private readonly Dictionary<int, Dictionary<long, Cell>> tables = new Dictionary<int, Dictionary<long, Cell>>();
        private readonly List<Slot> slots = new List<Slot>();
        internal static char[] Separators;

        // Methods
        public void Store(int table, long key, long first, long second)
        {
            if (!this.tables.ContainsKey(table))
            {
                this.tables.Add(table, new Dictionary<long, Cell>());
            }
            if (this.tables[table].ContainsKey(key))
            {
                // An existing key gets a fresh Cell, so both stored values are replaced, not just
                // one.
                this.tables[table][key] = new Cell(first, second);
            }
            else
            {
                this.tables[table].Add(key, new Cell(first, second));
            }
        }

        public void Assign(ColumnLayout layout, long value)
        {
            // A slot matches when precision, scale, minimum and maximum all equal the layout's;
            // offset and step are not compared.
            var matches = from slot in this.slots
                where (slot.GetAddress().GetPrecision() == layout.GetPrecision()) && (slot.GetAddress().GetScale() == layout.GetScale()) && (slot.GetAddress().GetMinimum() == layout.GetMinimum()) && (slot.GetAddress().GetMaximum() == layout.GetMaximum())
                select slot;
            // SingleOrDefault throws InvalidOperationException if more than one slot matches.
            Slot existing = matches.SingleOrDefault<Slot>();
            if (existing == null)
            {
                this.slots.Add(new Slot(layout, value));
            }
            else
            {
                // The existing slot keeps its own layout object and only copies offset and step,
                // so FindValue still finds it by that original reference, not by the layout passed
                // here.
                existing.GetAddress().SetOffset(layout.GetOffset());
                existing.GetAddress().SetStep(layout.GetStep());
                existing.SetValue(value);
            }
        }

        private static void AddBlocks(int table, Dictionary<long, Cell> cells, List<BlockInfo> blocks)
        {
            foreach (KeyValuePair<long, Cell> pair in cells)
            {
                blocks.Add(new BlockInfo(table, pair.Key, pair.Value.GetSecond()));
            }
        }

        public void Remove2(int table, long key)
        {
            if (this.tables.ContainsKey(table))
            {
                // An absent key is ignored, as is an unknown table.
                this.tables[table].Remove(key);
            }
        }

        public void ClearSlots()
        {
            this.slots.Clear();
        }

        public List<long> GetKeys(int table)
        {
            // Returns a new list, so callers may change it without touching the index; an unknown
            // table gives an empty list.
            List<long> keys = new List<long>();
            if (this.tables.ContainsKey(table))
            {
                foreach (long key in this.tables[table].Keys)
                {
                    keys.Add(key);
                }
            }
            return keys;
        }

        public long? FindFirst(int table, long key)
        {
            if (this.tables.ContainsKey(table) && this.tables[table].ContainsKey(key))
            {
                // Returns the cell's second value, the one GetReadings copies into each BlockInfo.
                return new long?(this.tables[table][key].GetSecond());
            }
            return null;
        }

        public long? FindSecond(int table, long key)
        {
            if (this.tables.ContainsKey(table) && this.tables[table].ContainsKey(key))
            {
                // Returns the cell's first value, the one Shift adjusts.
                return new long?(this.tables[table][key].GetFirst());
            }
            return null;
        }

        public List<BlockInfo> GetReadings(int? table)
        {
            List<BlockInfo> blocks = new List<BlockInfo>();
            // A null table collects every table's cells; an unknown table gives an empty list.
            if (table.HasValue)
            {
                if (this.tables.ContainsKey(table.Value))
                {
                    RecordIndex.AddBlocks(table.Value, this.tables[table.Value], blocks);
                }
            }
            else
            {
                foreach (KeyValuePair<int, Dictionary<long, Cell>> pair in this.tables)
                {
                    RecordIndex.AddBlocks(pair.Key, pair.Value, blocks);
                }
            }
            // OrderBy is stable, so blocks with equal positions keep their dictionary enumeration
            // order.
            return blocks.OrderBy<BlockInfo, long>(block => block.GetPosition()).ToList<BlockInfo>();
        }

        public void UpdateSecond(int table, long key, long second)
        {
            if (this.tables.ContainsKey(table) && this.tables[table].ContainsKey(key))
            {
                this.tables[table][key].SetSecond(second);
            }
        }

        public IEnumerable<Slot> GetSlots()
        {
            // Hands out the live list, so calling Assign or ClearSlots while a caller enumerates
            // it makes that enumeration throw.
            return this.slots;
        }

        public long? FindValue(ColumnLayout layout)
        {
            var matches = from slot in this.slots
                where (object) slot.GetAddress() == (object) layout
                select slot;
            Slot found = matches.SingleOrDefault<Slot>();
            if (found != null)
            {
                return new long?(found.GetValue());
            }
            return null;
        }

        public void Shift(long delta)
        {
            foreach (Dictionary<long, Cell> cells in this.tables.Values)
            {
                foreach (Cell cell in cells.Values)
                {
                    // Only first values move; for example first 100 with delta -20 becomes 80,
                    // while second values stay unchanged.
                    cell.SetFirst(cell.GetFirst() + delta);
                }
            }
            foreach (Slot slot in this.slots)
            {
                slot.SetValue(slot.GetValue() + delta);
            }
        }

        private sealed class Cell
        {
            private long first;
            private long second;

            // Methods
            public Cell(long first, long second)
            {
                this.SetFirst(first);
                this.SetSecond(second);
            }

            [SpecialName]
            public long GetFirst()
            {
                return this.first;
            }

            [SpecialName]
            public void SetFirst(long value)
            {
                this.first = value;
            }

            [SpecialName]
            public long GetSecond()
            {
                return this.second;
            }

            [SpecialName]
            public void SetSecond(long value)
            {
                this.second = value;
            }
        }
    }
}

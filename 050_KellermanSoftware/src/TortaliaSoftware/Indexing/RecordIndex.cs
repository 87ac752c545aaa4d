/*
 * Keeps TimeWindow rows in a list plus three per-Parent lookups: by StartTicks, by StartTicks +
 * EndTicks, and a sorted EndTicks lookup for nearest-match queries. Add2, Remove and ClearAll
 * update the list and all three lookups together, so they stay consistent only if rows change
 * through these methods. The StartTicks and sum lookups hold one row per key; the EndTicks lookup
 * keeps every row that shares a key.
 */
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;

namespace TortaliaSoftware.Indexing
{
    /// <summary>
    ///     A flat table for foreign keys perspective
    /// </summary>
    internal sealed class RecordIndex
    {
        /// <summary>
        /// Every added row in insertion order, duplicates included.
        /// </summary>
        private readonly List<TimeWindow> _rows;
        /// <summary>
        /// Per Parent, rows grouped by EndTicks in ascending key order, a list per key since
        /// several rows may end at the same tick.
        /// </summary>
        private readonly Dictionary<BlockKind, SortedDictionary<long, List<TimeWindow>>> primaryKeyLookup;
        /// <summary>
        /// Per Parent, one row per StartTicks + EndTicks; start 100 and end 250 give 350, as do
        /// start 150 and end 200, and the later Add2 replaces the earlier row.
        /// </summary>
        private readonly Dictionary<BlockKind, Dictionary<long, TimeWindow>> compositeLookup;
        private ForeignKeyAttribute.KeyedCache flatTableIndexLookup;

        public RecordIndex()
        {
            flatTableIndexLookup = new ForeignKeyAttribute.KeyedCache();
            _rows = new List<TimeWindow>();
            flatTableIndexLookup.ValueMap = new Dictionary<BlockKind, Dictionary<long, TimeWindow>>();
            primaryKeyLookup = new Dictionary<BlockKind, SortedDictionary<long, List<TimeWindow>>>();
            compositeLookup = new Dictionary<BlockKind, Dictionary<long, TimeWindow>>();
        }

        public IEnumerable<TimeWindow> Records
        {
            // Returns the live list, not a copy, so it reflects later Add2, Remove and ClearAll
            // calls.
            get { return _rows; }
        }


        public void ClearAll()
        {
            _rows.Clear();
            flatTableIndexLookup.ValueMap.Clear();
            primaryKeyLookup.Clear();
            compositeLookup.Clear();
        }


        public void Add2(TimeWindow singleFlatRow)
        {
            _rows.Add(singleFlatRow);

            if (flatTableIndexLookup.ValueMap.ContainsKey(singleFlatRow.Parent))
            {
                // A second row with the same Parent and StartTicks replaces the first in this
                // lookup, though both stay in _rows.
                flatTableIndexLookup.ValueMap[singleFlatRow.Parent][singleFlatRow.StartTicks] = singleFlatRow;
            }
            else
            {
                flatTableIndexLookup.ValueMap.Add(singleFlatRow.Parent,
                    new Dictionary<long, TimeWindow>() { { singleFlatRow.StartTicks, singleFlatRow } });
            }

            if (primaryKeyLookup.ContainsKey(singleFlatRow.Parent))
            {
                // Rows sharing EndTicks are appended, so First() in FindNearest returns the
                // earliest still present.
                if (primaryKeyLookup[singleFlatRow.Parent].ContainsKey(singleFlatRow.EndTicks))
                    primaryKeyLookup[singleFlatRow.Parent][singleFlatRow.EndTicks].Add(singleFlatRow);
                else
                    primaryKeyLookup[singleFlatRow.Parent].Add(singleFlatRow.EndTicks,
                        new List<TimeWindow>() { singleFlatRow });
            }
            else
            {
                primaryKeyLookup.Add(singleFlatRow.Parent,
                    new SortedDictionary<long, List<TimeWindow>>()
                    {
                        { singleFlatRow.EndTicks, new List<TimeWindow>() { singleFlatRow } }
                    });
            }

            if (compositeLookup.ContainsKey(singleFlatRow.Parent))
            {
                compositeLookup[singleFlatRow.Parent][singleFlatRow.StartTicks + singleFlatRow.EndTicks] =
                    singleFlatRow;
            }
            else
            {
                compositeLookup.Add(singleFlatRow.Parent,
                    new Dictionary<long, TimeWindow>()
                    {
                        { singleFlatRow.StartTicks + singleFlatRow.EndTicks, singleFlatRow }
                    });
            }
        }


        public void Remove(TimeWindow singleFlatRow)
        {
            _rows.Remove(singleFlatRow);

            if (flatTableIndexLookup.ValueMap.ContainsKey(singleFlatRow.Parent))
            {
                flatTableIndexLookup.ValueMap[singleFlatRow.Parent].Remove(singleFlatRow.StartTicks);
            }

            if (primaryKeyLookup.ContainsKey(singleFlatRow.Parent))
            {
                SortedDictionary<long, List<TimeWindow>> keyDictionary = primaryKeyLookup[singleFlatRow.Parent];
                if (keyDictionary.ContainsKey(singleFlatRow.EndTicks))
                {
                    List<TimeWindow> keyRows = keyDictionary[singleFlatRow.EndTicks];
                    // A one-row list is dropped along with its key rather than emptied, so lists
                    // here are never empty when FindNearest calls First().
                    if (keyRows.Count == 1)
                        keyDictionary.Remove(singleFlatRow.EndTicks);
                    else
                        keyRows.Remove(singleFlatRow);
                }
            }

            if (compositeLookup.ContainsKey(singleFlatRow.Parent))
            {
                compositeLookup[singleFlatRow.Parent]
                    .Remove(singleFlatRow.StartTicks + singleFlatRow.EndTicks);
            }
        }


        public List<TimeWindow> GetByKey(BlockKind relationship)
        {
            List<TimeWindow> tempRows = new List<TimeWindow>();
            if (flatTableIndexLookup.ValueMap.ContainsKey(relationship))
            {
                // Copies into a new list, so callers may change the result without touching the
                // index.
                tempRows.AddRange(flatTableIndexLookup.ValueMap[relationship].Values);
            }
            return tempRows;
        }


        /// <summary>
        /// primaryKey is matched against StartTicks; the result is null when the Parent or the key
        /// is absent.
        /// </summary>
        public TimeWindow Find(BlockKind relationship, long primaryKey)
        {
            Dictionary<long, TimeWindow> parentDictionary = null;
            if (flatTableIndexLookup.ValueMap.ContainsKey(relationship))
            {
                parentDictionary = flatTableIndexLookup.ValueMap[relationship];
            }

            if (parentDictionary != null && parentDictionary.ContainsKey(primaryKey))
            {
                return parentDictionary[primaryKey];
            }

            return null;
        }


        /// <summary>
        /// compositeKey must equal the wanted row's StartTicks + EndTicks, as Add2 stores it.
        /// </summary>
        public TimeWindow FindComposite(BlockKind relationship, long compositeKey)
        {
            Dictionary<long, TimeWindow> parentDictionary = null;

            if (compositeLookup.ContainsKey(relationship))
            {
                parentDictionary = compositeLookup[relationship];
            }
            if (parentDictionary != null && parentDictionary.ContainsKey(compositeKey))
            {
                return parentDictionary[compositeKey];
            }

            return null;
        }


        /// <summary>
        ///     Find the row with the smallest key that is greater than or equal to this
        /// </summary>
        /// <param name="relationship"></param>
        /// <param name="startingAt"></param>
        /// <returns></returns>
        public TimeWindow FindNearest(BlockKind relationship, long startingAt)
        {
            if (!primaryKeyLookup.ContainsKey(relationship))
                return null;

            SortedDictionary<long, List<TimeWindow>> keyDictionary = primaryKeyLookup[relationship];
            // SortedDictionary yields keys ascending, so the loop can walk this copy from the
            // largest key down.
            List<long> keys = new List<long>(keyDictionary.Keys);
            TimeWindow nearest = null;

            // Each key at or above startingAt overwrites nearest and the first smaller key stops
            // the loop; with keys 10, 20, 30 and startingAt 15 it visits 30, then 20, stops at 10,
            // and returns the first row at 20, or null if no key qualifies.
            for (int i = keys.Count - 1; i > -1; i--)
            {
                if (keys[i] < startingAt)
                    break;

                nearest = keyDictionary[keys[i]].First();
            }

            return nearest;
        }
    }
}

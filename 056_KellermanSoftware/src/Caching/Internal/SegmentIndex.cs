/*
 * Indexes segments by block kind so callers can look them up by start offset, by end offset, or as
 * the shortest one at least a given length. Add2 and Remove3 update the flat list and all three
 * per-kind maps together, and each lookup reads one of those maps. Segments should therefore go in
 * and out only through these two methods, or the maps drift apart. The flat list and the
 * end-offset map are held on a StorageCache object that the constructor creates.
 */
using System.Collections.Generic;
using System.Linq;
using TortaliaSoftware.NinjaDatabasePro;

namespace Caching.Internal
{
    internal sealed class SegmentIndex
    {
        /// <summary>
        /// Per kind, this maps start offset to segment. A later segment with the same kind and
        /// start replaces the earlier one here, but both stay in the lists.
        /// </summary>
        private readonly Dictionary<BlockKind, Dictionary<long, Segment>> segmentsByStart;
        /// <summary>
        /// Per kind, this holds every added segment in insertion order, and FindSmallestFitting
        /// scans it.
        /// </summary>
        private readonly Dictionary<BlockKind, List<Segment>> segmentsByKey;
        private BaseStorageLogic.StorageCache cache;

        public IEnumerable<Segment> Segments => cache.pendingRecords;

        public int Count => cache.pendingRecords.Count;

        public SegmentIndex()
        {
            cache = new BaseStorageLogic.StorageCache();
            cache.pendingRecords = new List<Segment>();
            segmentsByStart = new Dictionary<BlockKind, Dictionary<long, Segment>>();
            segmentsByKey = new Dictionary<BlockKind, List<Segment>>();
            cache.recordsByKey = new Dictionary<BlockKind, Dictionary<long, Segment>>();
        }

        public void Clear()
        {
            cache.pendingRecords.Clear();
            segmentsByStart.Clear();
            segmentsByKey.Clear();
            cache.recordsByKey.Clear();
        }

        public void Add2(Segment segment)
        {
            cache.pendingRecords.Add(segment);

            if (segmentsByStart.ContainsKey(segment.Key))
            {
                segmentsByStart[segment.Key][segment.Start] = segment;
            }
            else
            {
                Dictionary<long, Segment> byStart = new Dictionary<long, Segment>();
                byStart.Add(segment.Start, segment);
                segmentsByStart.Add(segment.Key, byStart);
            }

            if (segmentsByKey.ContainsKey(segment.Key))
            {
                segmentsByKey[segment.Key].Add(segment);
            }
            else
            {
                List<Segment> list = new List<Segment>();
                list.Add(segment);
                segmentsByKey.Add(segment.Key, list);
            }

            if (cache.recordsByKey.ContainsKey(segment.Key))
            {
                // The end key is Start + Length, so a segment at 100 with length 20 is filed under
                // 120, which FindByKeyAndEnd(key, 120) then returns.
                cache.recordsByKey[segment.Key][segment.Start + segment.Length] = segment;
                return;
            }

            Dictionary<long, Segment> byEnd = new Dictionary<long, Segment>();
            byEnd.Add(segment.Start + segment.Length, segment);
            cache.recordsByKey.Add(segment.Key, byEnd);
        }

        /// <summary>
        /// Kinds missing from a map are skipped, and List and Dictionary removals of absent entries
        /// do not throw, so removing a segment that was never added is harmless.
        /// </summary>
        public void Remove3(Segment segment)
        {
            cache.pendingRecords.Remove(segment);

            if (segmentsByStart.ContainsKey(segment.Key))
            {
                segmentsByStart[segment.Key].Remove(segment.Start);
            }

            if (segmentsByKey.ContainsKey(segment.Key))
            {
                segmentsByKey[segment.Key].Remove(segment);
            }

            if (cache.recordsByKey.ContainsKey(segment.Key))
            {
                cache.recordsByKey[segment.Key].Remove(segment.Start + segment.Length);
            }
        }

        /// <summary>
        /// Builds a new list from the start map, so segments sharing a start appear once. An
        /// unknown kind gives an empty list, not null.
        /// </summary>
        public List<Segment> FindByKey(BlockKind key)
        {
            List<Segment> result = new List<Segment>();
            if (segmentsByStart.ContainsKey(key))
            {
                result.AddRange(segmentsByStart[key].Values);
            }
            return result;
        }

        /// <summary>
        /// Returns null when either the kind or the start offset is not indexed.
        /// </summary>
        public Segment FindByKeyAndStart(BlockKind key, long start)
        {
            if (segmentsByStart.ContainsKey(key))
            {
                Dictionary<long, Segment> byStart = segmentsByStart[key];
                if (byStart.ContainsKey(start))
                {
                    return byStart[start];
                }
            }
            return null;
        }

        public Segment FindByKeyAndEnd(BlockKind key, long end)
        {
            if (cache.recordsByKey.ContainsKey(key))
            {
                Dictionary<long, Segment> byEnd = cache.recordsByKey[key];
                if (byEnd.ContainsKey(end))
                {
                    return byEnd[end];
                }
            }
            return null;
        }

        /// <summary>
        /// Picks the shortest segment with Length &gt;= minLength; for example, lengths 8, 4 and 16
        /// with minLength 5 yield the 8. OrderBy is stable, so ties go to the earliest added, and
        /// null means nothing fits or the kind is unknown.
        /// </summary>
        public Segment FindSmallestFitting(BlockKind key, long minLength)
        {
            if (segmentsByKey.ContainsKey(key))
            {
                return segmentsByKey[key]
                    .Where(s => s.Length >= minLength)
                    .OrderBy(s => s.Length)
                    .FirstOrDefault();
            }
            return null;
        }
    }
}

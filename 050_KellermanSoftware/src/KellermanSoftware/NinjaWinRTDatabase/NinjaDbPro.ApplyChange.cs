/*
 * Resolves the records linked from an object graph breadth-first, starting from a descriptor for
 * the root instance. Each dequeued descriptor with a one-to-one relationship is loaded through
 * ProcessRecordAsync. Any other relationship goes to EnqueueRecordAsync. The result is then
 * written with whichever setter Ⴍ() or Ⴜ() returns. Per-object, per-type counters give each repeat
 * of the same pair the next index, so the Nth occurrence selects the Nth matching record.
 * BuildRelationships and QueueRelatedItems then extend the queue, seeing the descriptors already
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Windows.Storage;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task ApplyChangeAsync(object instance, Type keyType, long recordId, CancellationToken token)
        {
            // A null instance returns at once, so nothing is fetched or assigned.
            if (instance == null)
                return;

            // pendingItems is the breadth-first frontier, and items collects the descriptors that
            // have finished processing.
            Queue<MemberDescriptor> pendingItems = new Queue<MemberDescriptor>();
            List<MemberDescriptor> items = new List<MemberDescriptor>();

            // The root carries the caller's key type and record id.
            MemberDescriptor root = new MemberDescriptor();
            root.Ⴅ(instance);
            root.RecordType = keyType;
            root.RecordId = recordId;
            pendingItems.Enqueue(root);

            // The two branches keep separate counters, so one-to-one indices and other indices
            // never affect each other.
            Dictionary<Object, Dictionary<Type, int>> forwardCounts = new Dictionary<Object, Dictionary<Type, int>>();
            Dictionary<Object, Dictionary<Type, int>> cachedTypeCounts = new Dictionary<Object, Dictionary<Type, int>>();

            while (pendingItems.Count > 0)
            {
                // Cancellation is checked once per descriptor and is also passed into each awaited
                // call.
                token.ThrowIfCancellationRequested();
                MemberDescriptor current = pendingItems.Dequeue();

                Relationship? relationship = current.Ⴐ();

                if (relationship.HasValue)
                {
                    if (relationship.Value == Relationship.OneToOne)
                    {
                        object currentKey = current.Ⴅ();
                        Type currentType = current.RecordType;

                        // The first sighting of a key/type pair gets 0, and each later one adds 1.
                        // Three descriptors with the same Ⴅ() value and RecordType get indices 0,
                        // 1 and 2.
                        if (!cachedTypeCounts.ContainsKey(currentKey))
                        {
                            Dictionary<Type, int> counts = new Dictionary<Type, int>();
                            counts.Add(currentType, 0);
                            cachedTypeCounts.Add(currentKey, counts);
                        }
                        else
                            if (!cachedTypeCounts[currentKey].ContainsKey(currentType))
                                cachedTypeCounts[currentKey].Add(currentType, 0);
                            else
                                cachedTypeCounts[currentKey][currentType] = cachedTypeCounts[currentKey][currentType] + 1;

                        // A false result skips the setter and the expansion, so this descriptor is
                        // never added to items and nothing beneath it is queued.
                        if (!await ProcessRecordAsync(current, cachedTypeCounts[currentKey][currentType], token).ConfigureAwait(false))
                            continue;
                    }
                    else
                    {
                        object otherObject = current.Ⴅ();
                        Type otherType = current.RecordType;

                        if (!forwardCounts.ContainsKey(otherObject))
                        {
                            Dictionary<Type, int> counts = new Dictionary<Type, int>();
                            counts.Add(otherType, 0);
                            forwardCounts.Add(otherObject, counts);
                        }
                        else
                            if (!forwardCounts[otherObject].ContainsKey(otherType))
                                forwardCounts[otherObject].Add(otherType, 0);
                            else
                                forwardCounts[otherObject][otherType] = forwardCounts[otherObject][otherType] + 1;

                        // EnqueueRecordAsync receives the queue itself, and a false result skips
                        // the rest of this iteration as above.
                        if (!await EnqueueRecordAsync(pendingItems, current, forwardCounts[otherObject][otherType], token).ConfigureAwait(false))
                            continue;
                    }

                    // Ⴍ() takes precedence. The three-argument SetValue passes null as its last
                    // argument.
                    if (current.Ⴍ() != null)
                        current.Ⴍ().SetValue(current.Ⴅ(), current.Ⴗ());
                    else if (current.Ⴜ() != null)
                        current.Ⴜ().SetValue(current.Ⴅ(), current.Ⴗ(), null);
                }

                // Descriptors without a relationship, the root included, come straight here.
                BuildRelationships(pendingItems, current, items);
                QueueRelatedItems(pendingItems, current, items);

                // Adding after expansion means both calls above see only earlier descriptors, not
                // the current one.
                items.Add(current);
            }
        }

        private async Task<bool> ProcessRecordAsync(MemberDescriptor relation, int index, CancellationToken token)
        {
            // core.Ⴗ is looked up twice, once by RecordType and once by Ⴃ(). The occurrence index
            // is widened to long.
            DataRecord resolved = await FetchRecordAsync(core.Ⴗ[relation.RecordType], core.Ⴗ[relation.Ⴃ()], relation.Ⴈ(), (long)index).ConfigureAwait(false);

            // A missing record makes the caller skip this descriptor.
            if (resolved == null)
                return false;

            // The value is read from the fetched record's Period and Timestamp, and that Timestamp
            // becomes the descriptor's RecordId.
            object value = await ReadValueAsync(resolved.Period, relation.RecordType, resolved.Timestamp, token).ConfigureAwait(false);
            relation.Ⴅ(value);
            relation.RecordId = resolved.Timestamp;

            return true;
        }
    }
}

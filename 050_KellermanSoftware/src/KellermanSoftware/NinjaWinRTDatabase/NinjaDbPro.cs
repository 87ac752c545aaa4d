/*
 * Tracks stored records and walks foreign-key relationships between them. QueueRelatedItems looks
 * at each foreign-key property of a record type. It either links the property to an already-loaded
 * parent, skips it, or queues a new descriptor that carries the parent's context. IndexRecord
 * removes the record's cache entry, requires an open database and appends the record's offset to
 * its type's list. Two async helpers seek the shared core stream and write one 64-bit value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private void QueueRelatedItems(Queue<MemberDescriptor> queue, MemberDescriptor descriptor, IEnumerable<MemberDescriptor> items)
        {
            foreach (Tuple<PropertyInfo, Relationship> mapping in ReflectionCache.GetForeignKeyProperties(descriptor.RecordType))
            {
                PropertyFilter filter = new PropertyFilter();
                filter.Mapping = mapping;
                Relationship? relationship = descriptor.GetRelationship();

                // A root or child descriptor looking at a Parent-typed property first tries to
                // reuse a matching item from items; if none matches, control falls through and a
                // new descriptor is queued.
                if ((!relationship.HasValue || relationship == Relationship.Child) && mapping.Item2 == Relationship.Parent)
                {
                    MemberDescriptor match = items.Where(filter.Matches).FirstOrDefault();
                    if (match != null)
                    {
                        mapping.Item1.SetValue(descriptor.GetValue(), match.GetValue());
                        continue;
                    }
                }
                else if (descriptor.GetRelationship() == Relationship.Child
                         && mapping.Item2 == Relationship.Child
                         && descriptor.GetParentType() == mapping.Item1.PropertyType)
                {
                    // A child's Child-typed property whose type equals its parent type gets no new
                    // descriptor.
                    continue;
                }

                // The parent value, id and property travel with the queued descriptor so it can
                // later be tied back to the record that produced it.
                MemberDescriptor related = new MemberDescriptor();
                related.RecordType = mapping.Item1.PropertyType;
                related.SetRelationship(new Relationship?(mapping.Item2));
                related.SetParentType(descriptor.RecordType);
                related.SetParentValue(descriptor.GetValue());
                related.SetParentId(descriptor.RecordId);
                related.SetParentProperty(mapping.Item1);
                queue.Enqueue(related);
            }
        }

        private void EnsureDatabaseOpen()
        {
            if (!IsDatabaseOpen)
            {
                throw new NinjaDbProException(SchemaClass.DecodeString(1, null, 1978446216), new object[0]);
            }
        }

        private void IndexRecord(Type type, long key)
        {
            // The cache entry is removed before the open check, so eviction happens even when the
            // check throws.
            cache.Remove(FormatKey(type, key));
            EnsureDatabaseOpen();

            // Types without a registered id are silently left unindexed.
            if (core.TypeIds.ContainsKey(type))
            {
                AddOffset(core.TypeIds[type], key);
            }
        }

        private void AddOffset(int typeId, long offset)
        {
            // Lists are created on first use; duplicate offsets are not filtered.
            if (core.OffsetLists.ContainsKey(typeId))
            {
                core.OffsetLists[typeId].Add(offset);
            }
            else
            {
                List<long> offsets = new List<long>();
                offsets.Add(offset);
                core.OffsetLists.Add(typeId, offsets);
            }
        }

        private Task ReadStreamAsync(long position, long value)
        {
            // Seek and write share the core stream's position, so the seek must come first.
            core.Stream.Seek(position);
            return StorageWriter.WriteInt64Async(core.Stream, value);
        }

        private Task ReadAtOffsetAsync(long position, long value, bool exactPosition)
        {
            // For position 100, exactPosition false writes the value at 108.
            long target = exactPosition ? position : position + 8L;
            core.Stream.Seek(target);
            return StorageWriter.WriteInt64Async(core.Stream, value);
        }
    }
}

/*
 * Writes entity records into the data stream and keeps the free-space list, the record index and
 * the per-type property caches in step. SaveEntity finds the key, created, modified and dirty
 * properties through locked reflection caches, picks insert or update from the key value, and
 * stamps those properties before InsertEntity or UpdateEntity serialize the object. Both of those
 * go through WriteRecord, which encrypts and/or compresses the bytes, prefixes a format byte, and
 * then rewrites in place, grows into neighbouring free or padding space, or appends. Placement
 * edits freeBlocks, and while a transaction is open it also adjusts Pending blocks and defers
 * index saves.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.IO;
using System.Reflection;
using App.IndexManagement;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A simple embedded object oriented database that allows full LINQ queries with no server required (no DB setup required)
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// The primary key of a class
        /// </summary>
        internal static PropertyInfo GetPrimaryKeyProperty(Type type)
        {
            // The lock covers both TryFind helpers as well, because they add to primaryKeyCache
            // without locking it themselves.
            lock (primaryKeyCache)
            {
                if (primaryKeyCache.ContainsKey(type))
                {
                    return primaryKeyCache[type];
                }

                // The attribute wins over the naming convention; if neither finds a property,
                // nothing is cached and the exception below is thrown on every call for that type.
                if (TryFindPrimaryKey(type))
                {
                    return primaryKeyCache[type];
                }
                else if (TryFindIdProperty(type))
                {
                    return primaryKeyCache[type];
                }
            }

            throw new NinjaDbProException(DisableAutoAttribute.DecodeString(66031737, 8, 2L), type.Name);
        }

        /// <summary>
        /// Figures out if we have a primary key by attribute
        /// </summary>
        private static bool TryFindPrimaryKey(Type type)
        {
// ReSharper disable once LoopCanBeConvertedToQuery
            foreach (MemberInfo member in GetCachedProperties(type))
            {
                // Attributes are read with inherit set to false, so only a PrimaryKeyAttribute on
                // the property itself counts. Unlike the convention path, no property type check
                // is made here.
                if (member.GetCustomAttributes(typeof(PrimaryKeyAttribute), false).Length > 0)
                {
                    primaryKeyCache.Add(type, member as PropertyInfo);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Figures out if we have a primary key by convention
        /// </summary>
        private static bool TryFindIdProperty(Type type)
        {
            foreach (object member in GetCachedProperties(type))
            {
                // The property name is matched against two fixed names and two suffixes appended
                // to the class name; the first property that matches and is int or long becomes
                // the key.
                if (((member as PropertyInfo).Name == DatabaseCore.DecodeString(type, 7, 815229370))
                    || ((member as PropertyInfo).Name == DatabaseCore.DecodeString(type, 1, 815229371))
                    || ((member as PropertyInfo).Name == type.Name + DatabaseCore.DecodeString(type, 2, 815229375))
                    || (((PropertyInfo) member).Name == type.Name + DatabaseCore.DecodeString(type, 2, 815229368)))
                {
                    if (((PropertyInfo) member).PropertyType == typeof(int) ||
                        (member as PropertyInfo).PropertyType == typeof(long))
                    {
                        primaryKeyCache.Add(type, (PropertyInfo) member);
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Extract the created date (if any) from a class
        /// </summary>
        private static PropertyInfo GetCreatedProperty(Type type)
        {
            // Each of the four flag lookups follows the same pattern: a locked per-type cache, a
            // name match, no DisableAutoAttribute (inherited attributes included), and a type
            // check.
            lock (creationDateCache)
            {
                if (creationDateCache.ContainsKey(type))
                {
                    return creationDateCache[type];
                }
                foreach (MemberInfo member in GetCachedProperties(type))
                {
                    if ((member as PropertyInfo).Name == TimedCache.DecodeString(null, 5, 1427030383, 1)
                        && (member as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if ((member as PropertyInfo).PropertyType == typeof(DateTime) || (member as PropertyInfo).PropertyType == typeof(DateTime?))
                        {
                            creationDateCache.Add(type, member as PropertyInfo);
                            return member as PropertyInfo;
                        }
                    }
                }
                // A null entry is cached as well, so the property scan for a type without this
                // property runs only once.
                creationDateCache.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Extract the last saved date (if any) from a class
        /// </summary>
        private static PropertyInfo GetModifiedProperty(Type type)
        {
            lock (modifiedDateCache)
            {
                if (modifiedDateCache.ContainsKey(type))
                {
                    return modifiedDateCache[type];
                }
// ReSharper disable once LoopCanBeConvertedToQuery
                foreach (MemberInfo member in GetCachedProperties(type))
                {
                    if ((member as PropertyInfo).Name == ValueCell.DecodeString(4, 1844773379, 14) && (member as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if ((member as PropertyInfo).PropertyType == typeof(DateTime) || (member as PropertyInfo).PropertyType == typeof(DateTime?))
                        {
                            modifiedDateCache.Add(type, (PropertyInfo)member);
                            return member as PropertyInfo;
                        }
                    }
                }
                modifiedDateCache.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Extract the deleted flag (if any) from a class
        /// </summary>
        private static PropertyInfo GetDeletedProperty(Type type)
        {
            lock (deletedFlagCache)
            {
                if (deletedFlagCache.ContainsKey(type))
                {
                    return deletedFlagCache[type];
                }

                foreach (MemberInfo member in GetCachedProperties(type))
                {
                    if ((member as PropertyInfo).Name == DatabaseCore.DecodeString(typeof(IndexContext.DeletedFlag), 6, 815229345)
                        && (member as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        // Both bool and bool? are accepted; any other type with the matching name
                        // is ignored.
                        if ((member as PropertyInfo).PropertyType == typeof(bool) || (member as PropertyInfo).PropertyType == typeof(bool?))
                        {
                            deletedFlagCache.Add(type, (PropertyInfo)member);
                            return member as PropertyInfo;
                        }
                    }
                }
                deletedFlagCache.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Extract the row state (if any) from a class
        /// </summary>
        private static PropertyInfo GetDirtyProperty(Type type)
        {
            lock (dirtyFlagCache)
            {
                if (dirtyFlagCache.ContainsKey(type))
                {
                    return dirtyFlagCache[type];
                }
// ReSharper disable once LoopCanBeConvertedToQuery
                foreach (object member in GetCachedProperties(type))
                {
                    if ((member as PropertyInfo).Name == Common.DecodeString(null, 6, null, 1572795055)
                        && (member as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if ((member as PropertyInfo).PropertyType == typeof(bool) || (member as PropertyInfo).PropertyType == typeof(bool?))
                        {
                            dirtyFlagCache.Add(type, (PropertyInfo)member);
                            return member as PropertyInfo;
                        }
                    }
                }

                // Caching null means later saves of this type skip the dirty flag without scanning
                // properties again.
                dirtyFlagCache.Add(type, null);
                return null;
            }
        }

        /// <summary>
        /// Get the next default sequence number for a class
        /// </summary>
        private long NextId(Type type)
        {
            // After the first call for a type, ids come from the in-memory counter alone. For
            // example, a stored counter of 7 becomes 8 and 8 is returned.
            if (nextIds.ContainsKey(type))
            {
                nextIds[type] = nextIds[type] + 1;
                return nextIds[type];
            }
            if (tableIds.ContainsKey(type))
            {
                // On the first call for a type that already has a table id, the next id is
                // computed once from the index: existing keys {1, 2, 7} give 8, and no keys give
                // 1.
                object index = LoadIndex(indexStream);
                List<long> ids = ((TimedCache)index).GetKeys(tableIds[type]) as List<long>;
                long next = ids.Count == 0 ? 1 : ids.Max() + 1;
                nextIds.Add(type, next);
                return next;
            }

            // A type with no table id gets one first, so InsertEntity can later read
            // tableIds[type] without failing.
            AssignTableId(type);
            nextIds.Add(type, 1);
            return 1;
        }

        /// <summary>
        /// Get new table id from file storage
        /// </summary>
        private void AssignTableId(Type type)
        {
            // Returning early keeps table ids stable; a type's id is assigned only once.
            if (tableIds.ContainsKey(type))
            {
                return;
            }

            int maxId = 0;
            // The new id is one above the largest in use: with ids {1, 3} the new type gets 4, and
            // with none it gets 1.
            foreach (int tableId in tableIds.Values)
            {
                if (tableId > maxId)
                {
                    maxId = tableId;
                }
            }
            tableIds.Add(type, maxId + 1);
            // The new mapping is written out straight away through WriteFile.
            WriteFile(false);
        }

        /// <summary>
        /// Encrypt and/or compress data if required
        /// </summary>
        private byte[] ApplyTransforms(byte[] data)
        {
            // Encryption runs before compression here, and ReadRecordBytes undoes them in the
            // reverse order (decompress, then decrypt), so the two methods must change together.
            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                if (string.IsNullOrEmpty(EncryptionPassword))
                {
                    throw new NinjaDbProException(Common.DecodeString(null, 4, null, 1572795047));
                }

                // Salt and key size are set on the shared encryptor before every call, so the
                // current property values are always the ones in effect.
                fileContext.Encryption.Salt = EncryptionSalt;
                fileContext.Encryption.KeySize = EncryptionKeySize;
                data = fileContext.Encryption.EncryptBytes(data, EncryptionPassword);
            }

            if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                data = fileContext.Compression.CompressBytes(data);
            }

            return data;
        }

        /// <summary>
        /// Write a file and account for orphan data
        /// </summary>
        private void WriteRecordInPlace(IStorageStream stream, long offset, byte[] data, int newSize, int oldSize, bool isIndex)
        {
            // The caller guarantees newSize is not above oldSize, so the format byte and data fit
            // inside the old block.
            stream.Seek(offset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteBytes(stream, data);

            // The space left over is offset + newSize up to offset + oldSize. Example: offset
            // 1000, oldSize 100, newSize 60 leaves 40 bytes at 1060.
            if (newSize < oldSize)
            {
                RecordLocator next = null;
                if (isIndex)
                {
                    // For index records, padding that starts right after the old block is tried
                    // before a free block.
                    next = freeBlocks.FindByKey(BlockKind.Padding, offset + oldSize);
                }

                if (next == null)
                {
                    next = freeBlocks.FindByKey(BlockKind.Free, offset + oldSize);
                }

                if (next == null)
                {
                    // With no neighbour, the gap becomes its own Free block; in the example above
                    // that is start 1060, length 40.
                    object block = new RecordLocator(BlockKind.Free, offset + newSize, oldSize - newSize);
                    freeBlocks.Add2(block as RecordLocator);
                }
                else
                {
                    freeBlocks.Remove3(next);
                    // A neighbour is merged by moving its start back and growing its length by the
                    // gap. A block at 1100 of length 50 becomes start 1060, length 90.
                    object block = new RecordLocator(next.GetSource(), next.GetPrimaryKey() - (oldSize - newSize), next.GetIndexValue() + oldSize - newSize);
                    freeBlocks.Add2(block as RecordLocator);
                }

                if (IsTransactionOpen)
                {
                    // A Pending entry for this record is shrunk to newSize, so the space it
                    // records matches the record's new length.
                    object pending = freeBlocks.FindByKey(BlockKind.Pending, offset);
                    if (pending is RecordLocator)
                    {
                        freeBlocks.Remove3((RecordLocator)pending);
                        object block = new RecordLocator((pending as RecordLocator).GetSource(), (pending as RecordLocator).GetPrimaryKey(), newSize);
                        freeBlocks.Add2(block as RecordLocator);
                    }
                }
            }
        }

        /// <summary>
        /// Write a file using orphan data
        /// </summary>
        private bool TryWriteRecord(IStorageStream stream, long offset, byte[] data, int newSize, int oldSize, bool isIndex, out long newOffset)
        {
            // Strategies are tried in a fixed order: padding reuse (index records only), the free
            // block before the record, the free block after it, then both together. Each returns
            // false without writing if the space is too small.
            RecordLocator pending = null;

            if (IsTransactionOpen)
            {
                pending = freeBlocks.FindByKey(BlockKind.Pending, offset);
            }

            if (isIndex && TryReuseBlock(stream, offset, data, newSize, oldSize, pending, out newOffset))
            {
                return true;
            }

            // The block from FindComposite is treated as ending exactly at offset;
            // TryWriteAtBlockTail writes backwards into it on that basis.
            RecordLocator prev = freeBlocks.FindComposite(BlockKind.Free, offset);
            if (TryWriteAtBlockTail(stream, prev, offset, data, newSize, oldSize, pending, out newOffset))
            {
                return true;
            }

            RecordLocator next = freeBlocks.FindByKey(BlockKind.Free, offset + oldSize);

            if (TryWriteAtBlockHead(stream, next, offset, data, newSize, oldSize, pending, out newOffset))
            {
                return true;
            }

            return TryWriteBetweenBlocks(stream, prev, next, data, newSize, oldSize, pending, out newOffset);
        }

        /// <summary>
        /// Write a file using the next available orphan data
        /// </summary>
        private bool TryReuseBlock(IStorageStream stream, long offset, byte[] data, int newSize, int oldSize, RecordLocator pending, out long newOffset)
        {
            newOffset = 0;

            RecordLocator next = freeBlocks.FindByKey(BlockKind.Padding, offset + oldSize);

            if (next == null)
            {
                return false;
            }

            // The padding after the record plus the old space must hold the new size. Example:
            // oldSize 100, padding 32, newSize 120 gives 132 >= 120, so the write goes at offset.
            if (next.GetIndexValue() + oldSize >= newSize)
            {
                newOffset = offset;
                stream.Seek(newOffset, SeekOrigin.Begin);
                stream.WriteByte((byte) DataFormat);
                WriteBytes(stream, data);
                freeBlocks.Remove3(next);

                if (next.GetIndexValue() + oldSize > newSize)
                {
                    // The padding keeps what was not used: in the example it moves forward 20
                    // bytes and shrinks from 32 to 12.
                    object block = new RecordLocator(next.GetSource(), next.GetPrimaryKey() + newSize - oldSize, next.GetIndexValue() - (newSize - oldSize));
                    freeBlocks.Add2(block as RecordLocator);
                }

                if (pending != null)
                {
                    freeBlocks.Remove3(pending);
                    object block = new RecordLocator(pending.GetSource(), newOffset, newSize);
                    freeBlocks.Add2(block as RecordLocator);
                }

                return true;
            }

            // Padding that is too small is handed to FreeBlock before falling back to the other
            // strategies.
            FreeBlock(next);
            return false;
        }


        /// <summary>
        /// Write a file at the previous orphan data
        /// </summary>
        private bool TryWriteAtBlockTail(IStorageStream stream, RecordLocator previous, long offset, byte[] data, int newSize, int oldSize, RecordLocator pending, out long newOffset)
        {
            newOffset = 0;

            // The free space before the record plus the old space must cover newSize, otherwise
            // the block is left alone.
            if (previous == null || previous.GetIndexValue() + oldSize < newSize)
            {
                return false;
            }

            // The record moves back by the growth. Example: previous block 900 with length 50,
            // offset 950, oldSize 100, newSize 130 gives newOffset 920.
            newOffset = offset - (newSize - oldSize);
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte) DataFormat);
            WriteBytes(stream, data);
            freeBlocks.Remove3(previous);

            if (previous.GetIndexValue() + oldSize > newSize)
            {
                // The previous block keeps its start and loses the bytes taken: in the example it
                // becomes 900 with length 20.
                object block = new RecordLocator(previous.GetSource(), previous.GetPrimaryKey(), previous.GetIndexValue() - (newSize - oldSize));
                freeBlocks.Add2(block as RecordLocator);
            }

            if (pending != null)
            {
                // The pending entry moves to the new offset and size, so it covers the bytes now
                // in use.
                freeBlocks.Remove3(pending);
                object block = new RecordLocator(pending.GetSource(), newOffset, newSize);
                freeBlocks.Add2(block as RecordLocator);
            }

            return true;
        }
        
        /// <summary>
        /// Write a file at the next orphan data
        /// </summary>
        private bool TryWriteAtBlockHead(IStorageStream stream, RecordLocator next, long offset, byte[] data, int newSize, int oldSize, RecordLocator pending, out long newOffset)
        {
            newOffset = 0;

            // The record keeps its offset and grows forward into the free block that starts right
            // after it.
            if (next == null || next.GetIndexValue() + oldSize < newSize)
            {
                return false;
            }

            newOffset = offset;
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte) DataFormat);
            WriteBytes(stream, data);
            freeBlocks.Remove3(next);

            if (next.GetIndexValue() + oldSize > newSize)
            {
                // The free block's start moves forward by the growth and its length drops by the
                // same amount. Example: block 1100 of length 50, growth 30, becomes 1130 of length
                // 20.
                object block = new RecordLocator(next.GetSource(), next.GetPrimaryKey() + newSize - oldSize, next.GetIndexValue() - (newSize - oldSize));
                freeBlocks.Add2(block as RecordLocator);
            }

            if (pending != null)
            {
                freeBlocks.Remove3(pending);
                object block = new RecordLocator(pending.GetSource(), newOffset, newSize);
                freeBlocks.Add2(block as RecordLocator);
            }

            return true;
        }

        /// <summary>
        /// Write a file at the two adjacent orphan data
        /// </summary>
        private bool TryWriteBetweenBlocks(IStorageStream stream, RecordLocator previous, RecordLocator next, byte[] data, int newSize, int oldSize, RecordLocator pending, out long newOffset)
        {
            newOffset = 0;
            // Both neighbours are needed, and their lengths plus the old space must reach newSize.
            if (previous == null || next == null || previous.GetIndexValue() + next.GetIndexValue() + oldSize < newSize)
            {
                return false;
            }

            // The record starts where the previous block started. Example: previous 900 with
            // length 20, offset 920, oldSize 100, next 1020 with length 30, newSize 140.
            newOffset = previous.GetPrimaryKey();
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteBytes(stream, data);
            freeBlocks.Remove3(previous);
            freeBlocks.Remove3(next);

            if (previous.GetIndexValue() + next.GetIndexValue() + oldSize > newSize)
            {
                // Only the tail of the next block stays free. In the example, 20 bytes are taken
                // from it, leaving start 1040 with length 10, which is exactly 900 + 140.
                object block = new RecordLocator(next.GetSource(), next.GetPrimaryKey() + newSize - oldSize - previous.GetIndexValue(), next.GetIndexValue() - (newSize - oldSize - previous.GetIndexValue()));
                freeBlocks.Add2(block as RecordLocator);
            }

            if (pending != null)
            {
                freeBlocks.Remove3(pending);
                object block = new RecordLocator(pending.GetSource(), newOffset, newSize);
                freeBlocks.Add2(block as RecordLocator);
            }

            return true;
        }

        /// <summary>
        /// Write byte to the end of the stream
        /// </summary>
        private long AppendRecord(IStorageStream stream, byte[] data, int size, bool isIndex)
        {
            if (isIndex)
            {
                // Index records reserve IndexPadding extra bytes so later growth can use
                // TryReuseBlock instead of moving.
                size += IndexPadding;
            }

            long offset;
            // The free block chosen by FirstFrom for this size is reused if there is one;
            // otherwise the record goes at the end of the stream.
            object free = freeBlocks.FirstFrom(BlockKind.Free, size);
            if (free == null)
            {
                // When the stream is already positioned at its end, its position is used without a
                // Seek.
                if (stream.Length == stream.Position)
                {
                    offset = stream.Position;
                }
                else
                {
                    offset = stream.Seek(0, SeekOrigin.End);
                }
            }
            else
            {
                offset = stream.Seek(((RecordLocator)free).GetPrimaryKey(), SeekOrigin.Begin);
                freeBlocks.Remove3((RecordLocator)free);

                if (((RecordLocator)free).GetIndexValue() > size)
                {
                    // Unused space in the reused block stays free. Example: a block at 500 with
                    // length 80 and size 50 leaves 530 with length 30.
                    var remainder = new RecordLocator(((RecordLocator)free).GetSource(), ((RecordLocator)free).GetPrimaryKey() + size, ((RecordLocator)free).GetIndexValue() - size);
                    freeBlocks.Add2(remainder);
                }
            }

            stream.WriteByte((byte) DataFormat);
            WriteBytes(stream, data);

            if (IsTransactionOpen)
            {
                // Inside a transaction, each newly written block is recorded as Pending with its
                // offset and full size.
                var pending = new RecordLocator(BlockKind.Pending, offset, size);
                freeBlocks.Add2(pending);
            }

            if (isIndex && IndexPadding > 0)
            {
                WritePadding(stream, IndexPadding);
                // The padding block covers the last IndexPadding bytes of the reserved size, just
                // after the data.
                var padding = new RecordLocator(BlockKind.Padding, offset + size - IndexPadding, IndexPadding);
                freeBlocks.Add2(padding);
            }

            return offset;
        }

        /// <summary>
        /// Write an object to a file and update page count
        /// </summary>
        private long WriteRecord(IStorageStream stream, byte[] data, bool isNew, bool isIndex)
        {
            // Sizes are measured after the transforms, because the transformed bytes are what is
            // stored.
            data = ApplyTransforms(data);
            int size = GetEncodedSize(data);

            if (!isNew)
            {
                // For an existing record the caller must already have moved the stream to the
                // record's start; its position is taken as the offset.
                long offset = stream.Position;
                int oldSize = ReadBlockSize(stream, offset);
                // The cached size is dropped because the block at this offset is about to change
                // length or be abandoned.
                blockSizes.Remove(offset);//remove from size cache

                // Inside a transaction, only blocks that belong to the transaction are rewritten
                // or grown; any other old block is left untouched and the record is appended
                // instead.
                if (!IsTransactionOpen || IsTransactionBlock(offset))
                {
                    // Records that shrink or keep their size are always rewritten at the same
                    // offset.
                    if (size <= oldSize)
                    {
                        WriteRecordInPlace(stream, offset, data, size, oldSize, isIndex);
                        return offset;
                    }

                    if (TryWriteRecord(stream, offset, data, size, oldSize, isIndex, out offset))
                    {
                        return offset;
                    }
                }
            }

            // New records, and updates that find no room nearby, end up here and get a fresh
            // offset.
            return AppendRecord(stream, data, size, isIndex);
        }

        /// <summary>
        /// Read a file and handle encryption / compression
        /// </summary>
        private byte[] ReadRecordBytes(IStorageStream stream)
        {
            // The leading byte tells how the record was stored, so records written under different
            // formats can still be read.
            EncodingFormat format = (EncodingFormat)stream.ReadByte();

            object data = ReadBytes(stream);

            if (format == EncodingFormat.Compressed || format == EncodingFormat.EncryptedAndCompressed)
            {
                data = fileContext.Compression.DecompressBytes(data as byte[]);
            }

            if (format == EncodingFormat.Encrypted || format == EncodingFormat.EncryptedAndCompressed)
            {
                fileContext.Encryption.Salt = EncryptionSalt;
                fileContext.Encryption.KeySize = EncryptionKeySize;
                data = fileContext.Encryption.DecryptBytes((byte[]) data, EncryptionPassword);
            }

            return (byte[]) data;
        }

        /// <summary>
        /// Return the buffersize for a given offset
        /// </summary>
        private int ReadBlockSize(IStorageStream stream, long offset)
        {
            // Sizes are cached by offset; WriteRecord removes an entry before the block at that
            // offset changes.
            if (blockSizes.ContainsKey(offset))
            {
                return blockSizes[offset];
            }

            stream.Seek(offset, SeekOrigin.Begin);
            int size = ReadEncodedSize(stream);
            blockSizes.Add(offset, size);
            return size;
        }

        /// <summary>
        /// Extract the size of the next serialized object
        /// </summary>
        private int ReadEncodedSize(IStorageStream stream)
        {
            // The format byte is skipped, and the 1 added back counts it in the size.
            stream.ReadByte();
            return 1 + ReadObjectLength(stream);
        }

        /// <summary>
        /// Extract the size of the current serialized object
        /// </summary>
        private static int GetEncodedSize(byte[] data)
        {
            // Adds the format byte to the length GetObjectLength reports, which keeps it
            // consistent with ReadEncodedSize.
            return 1 + GetObjectLength(data);
        }

        /// <summary>
        /// Save a class to disk
        /// </summary>
        private void SaveEntity(EntityRecord record)
        {
            // Key and dirty properties are looked up first; GetPrimaryKeyProperty throws if the
            // type has no key.
            PropertyInfo idPropInfo = GetPrimaryKeyProperty(record.GetEntityType());
            MemberInfo dirtyMemberInfo = GetDirtyProperty(record.GetEntityType());
            long id = Convert.ToInt64(idPropInfo.GetValue(record.GetEntity(), null));
            // When restoring, the stored id is kept, no dates are stamped, and the table id is
            // assigned here because NextId is not called.
            if (IsRestoring())
            {
                AssignTableId(record.GetEntityType());
                RunTriggers(record.GetEntityType(), record.GetEntity(), TriggerAction.BeforeInsert);

                if (dirtyMemberInfo is PropertyInfo)
                {
                    (dirtyMemberInfo as PropertyInfo).SetValue(record.GetEntity(), false, null);
                }

                InsertEntity(record, id);
            }
            else if (id == 0)
            {
                RunTriggers(record.GetEntityType(), record.GetEntity(), TriggerAction.BeforeInsert);

                MemberInfo createdPropInfo = GetCreatedProperty(record.GetEntityType());
                if (createdPropInfo is PropertyInfo)
                {
                    (createdPropInfo as PropertyInfo).SetValue(record.GetEntity(), DateTime.Now, null);
                }
                object lastSavedProp = GetModifiedProperty(record.GetEntityType());
                if (lastSavedProp is PropertyInfo)
                {
                    (lastSavedProp as PropertyInfo).SetValue(record.GetEntity(), DateTime.Now, null);
                }

                id = NextId(record.GetEntityType());
                // An int key is narrowed with Convert.ToInt32, which throws an OverflowException
                // if the id goes past int.MaxValue.
                if ((idPropInfo as PropertyInfo).PropertyType == typeof(int))
                {
                    idPropInfo.SetValue(record.GetEntity(), Convert.ToInt32(id), null);
                }
                else
                {
                    (idPropInfo as PropertyInfo).SetValue(record.GetEntity(), id, null);
                }

                if (dirtyMemberInfo is PropertyInfo)
                {
                    (dirtyMemberInfo as PropertyInfo).SetValue(record.GetEntity(), false, null);
                }
                InsertEntity(record, id);
            }
            else if (id > 0)
            {
                RunTriggers(record.GetEntityType(), record.GetEntity(), TriggerAction.BeforeUpdate);
                MemberInfo modifiedPropInfo = GetModifiedProperty(record.GetEntityType());
                if (modifiedPropInfo is PropertyInfo)
                {
                    (modifiedPropInfo as PropertyInfo).SetValue(record.GetEntity(), DateTime.Now, null);
                }

                bool isChanged = HasChanged(record.GetEntity());
                if (isChanged)
                {
                    if (dirtyMemberInfo is PropertyInfo)
                    {
                        (dirtyMemberInfo as PropertyInfo).SetValue(record.GetEntity(), false, null);
                    }
                    UpdateEntity(record, id);
                }

                // The record is marked unmodified whether or not anything was written.
                record.SetModified(false);
            }
            else
            {
                // A negative key is rejected.
                throw new NinjaDbProException(DatabaseCore.DecodeString(typeof(IndexManager.NamedIndexFilter), 6, 815229357));
            }
            // The record gets its final id and the type is registered in cachedTables on every
            // successful path.
            record.SetId(id);
            cachedTables.RegisterType(record.GetEntityType());
        }

        /// <summary>
        /// Store the serialized bytes of an object under its key
        /// </summary>
        private void UpdateKeyIndex(IVersionedPayload payload)
        {
            // The serialized bytes are filed in _fileHeader under the key built from type and id,
            // replacing what was stored for the previous version.
            IComparable key = BuildKey(payload.GetEntityType(), payload.GetId());
            ByteLookup lookup = new ByteLookup(payload.GetData());
            _fileHeader.SetEntry(key as string, lookup);
        }

        /// <summary>
        /// Writes a new object to file
        /// </summary>
        /// <param name="record"></param>
        /// <param name="id"></param>
        private void InsertEntity(EntityRecord record, long id)
        {
            // Secondary indexes are updated before the data is written.
            fileContext.Indexes.InsertRecord(record.GetEntityType(), record.GetEntity(), id);

            var data = fileContext.Serializer.Serialize(record.GetEntity(), record.GetEntityType());
            // The returned value is the record's offset in dataStream, not its length. Only
            // TableIndex records are written as index records with padding.
            long size = WriteRecord(dataStream, (byte[])data, true, record.GetEntityType() == typeof(TableIndex));
            int tableId = tableIds[record.GetEntityType()];
            // Needs a table id for the type, which NextId or the restoring path in SaveEntity has
            // already assigned.
            WriteIndexEntry(indexStream, tableId, id, size);

            record.SetData((byte[]) data);
            record.SetPosition(size);
            record.SetId(id);
            UpdateKeyIndex(record);

            // Inside a transaction the insert is tracked and index saving is deferred; otherwise
            // dirty indexes for the table are saved now.
            if (IsTransactionOpen)
            {
                TrackInsert(tableId, id, size);
            }
            else
            {
                fileContext.Indexes.SaveIfDirty(tableId);
            }

            // The AfterInsert trigger runs only after the data and indexes have been written.
            RunTriggers(record.GetEntityType(), record.GetEntity(), TriggerAction.AfterInsert);
        }

        /// <summary>
        /// Updates a class in the file
        /// </summary>
        private void UpdateEntity(EntityRecord record, long id)
        {
            // Updates require a known table; an object whose type was never inserted is rejected
            // here.
            if (!tableIds.ContainsKey(record.GetEntityType()))
            {
                throw new NinjaDbProException(DatabaseCore.DecodeString(typeof(ErrorText), 5, 815229304), record.GetEntityType().Name, id);
            }

            int tableId = tableIds[record.GetEntityType()];
            fileContext.Indexes.UpdateRecordInIndexes(tableId, record.GetEntityType(), record.GetEntity(), id);

            object index = LoadIndex(indexStream);
            // The index gives the record's current offset; a missing entry means the id was never
            // stored and the update fails.
            long? pos = (index as TimedCache).GetFirst(tableId, id);

            if (!pos.HasValue)
            {
                throw new NinjaDbProException(DatabaseCore.DecodeString(typeof(IndexContext), 1, 815229308), record.GetEntityType().Name, id);
            }

            object data = fileContext.Serializer.Serialize(record.GetEntity(), record.GetEntityType());

            // The seek is required because WriteRecord reads an existing record's offset from the
            // stream position.
            dataStream.Seek(pos.Value, SeekOrigin.Begin);
            long newSize = WriteRecord(dataStream, (byte[])data, false, record.GetEntityType() == typeof(TableIndex));

            // A different returned offset means the record moved, and every reference to its
            // position must be updated.
            if (newSize != pos.Value)
            {
                // The latest offset per table and id is kept in pendingMoves, overwriting any
                // earlier move of the same record.
                if (pendingMoves.ContainsKey(tableId))
                {
                    if (pendingMoves[tableId].ContainsKey(id))
                    {
                        pendingMoves[tableId][id] = newSize;
                    }
                    else
                    {
                        pendingMoves[tableId].Add(id, newSize);
                    }
                }
                else
                {
                    pendingMoves.Add(tableId, new Dictionary<long, long>());
                    pendingMoves[tableId].Add(id, newSize);
                }

                UpdateIndexPosition(tableId, id, newSize);

                if (IsTransactionOpen)
                {
                    // Inside a transaction, the Pending block at the old offset is passed to
                    // FreeBlock.
                    RecordLocator pending = freeBlocks.FindByKey(BlockKind.Pending, pos.Value);
                    if (pending != null)
                    {
                        FreeBlock(pending);
                    }
                }
                else
                {
                    // Outside a transaction, the new offset is written straight into the index
                    // file at the stored pointer, if there is one.
                    long? pointer = (index as TimedCache).GetSecond(tableId, id);
                    if (pointer.HasValue)
                    {
                        WriteIndexValue(pointer.Value, newSize);
                    }
                }

                (index as TimedCache).SetSecond(tableId, id, newSize);
            }

            record.SetData((byte[])data);
            record.SetPosition(newSize);
            record.SetId(id);
            UpdateKeyIndex(record);

            // Index saving waits until the transaction ends, as in InsertEntity.
            if (!IsTransactionOpen)
            {
                fileContext.Indexes.SaveIfDirty(tableId);
            }

            RunTriggers(record.GetEntityType(), record.GetEntity(), TriggerAction.AfterUpdate);
        }

        /// <summary>
        /// Write a value at the given offset of the index file
        /// </summary>
        private void WriteIndexValue(long offset, long value)
        {
            // Writes one long value at an absolute offset in indexStream, leaving the stream just
            // after it.
            indexStream.Seek(offset, SeekOrigin.Begin);
            WriteLong(indexStream, value);
        }

        /// <summary>
        /// Write the first or second pointer of an index entry
        /// </summary>
        private void WriteIndexPointer(long offset, long value, bool first)
        {
            // The second pointer sits 8 bytes after the first, the width of one long.
            indexStream.Seek(first ? offset : offset + 8, SeekOrigin.Begin);
            WriteLong(indexStream, value);
        }
    }
}

/*
 * Saves entity objects and places their encoded bytes in a storage stream, reusing space tracked
 * in context.FreeBlocks. SaveEntity resolves the key, fires triggers, stamps audit dates and
 * assigns identities through GetNextIdentity before handing off to InsertEntity or UpdateEntity.
 * WriteRecord encodes the bytes with EncodeForStorage, then rewrites the record in place, grows it
 * into neighbouring Free or Padding blocks, or appends it through AppendRecord; ReadRecord
 * reverses the encoding. Each record is a format byte followed by the WriteByteArray block, and
 * context.RecordSizes caches record sizes by offset. Static per-type reflection lookups cache both
 * hits and misses in dictionaries guarded by locks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Xml.Serialization;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using KellermanSoftware.Serialization;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Stores a ColumnMetadata built from the descriptor's payload in freeSpace, under a key
        /// made from the descriptor's value type and offset.
        /// </summary>
        private void DeleteEntity(Indexing.IColumnDescriptor descriptor)
        {
            string cacheKey = BuildCacheKey(descriptor.GetValueType(), descriptor.GetOffset());
            Indexing.ColumnMetadata metadata = new Indexing.ColumnMetadata(descriptor.GetPayload());
            freeSpace.Set(cacheKey, metadata);
        }

		#region Private Methods
        
		#region Engine
        
		/// <summary>
		/// Chooses the write path from the database-open state and the key value. When
		/// GetIsDatabaseOpen is true, the type is registered, BeforeInsert fires and InsertEntity
		/// runs with the existing key. Otherwise a key of 0 marks a new entity that gets audit
		/// dates and a generated identity before InsertEntity. A positive key goes through
		/// BeforeUpdate and UpdateEntity, and a negative key throws.
		/// </summary>
		private void SaveEntity(Indexing.FieldDescriptor descriptor)
        {
            // GetPrimaryKeyProperty throws when the type has no key, so keyProperty is non-null
            // below; the insert flag property may be null.
            PropertyInfo keyProperty = GetPrimaryKeyProperty(descriptor.GetValueType());
            PropertyInfo insertFlagProperty = GetInsertFlagProperty(descriptor.GetValueType());
            // The key is read as a long whether the property is int or long, so a single set of
            // comparisons covers both.
            long id = Convert.ToInt64(keyProperty.GetValue(descriptor.GetMetadataValue(), null));

            if (GetIsDatabaseOpen())
            {
                RegisterTypeInSchema(descriptor.GetValueType());
                FireTriggers(descriptor.GetValueType(), descriptor.GetMetadataValue(), TriggerAction.BeforeInsert);
                if (insertFlagProperty != null)
                    insertFlagProperty.SetValue(descriptor.GetMetadataValue(), false, null);
                InsertEntity(descriptor, id);
            }
            else if (id == 0)
            {
                FireTriggers(descriptor.GetValueType(), descriptor.GetMetadataValue(), TriggerAction.BeforeInsert);

                PropertyInfo createdProperty = GetCreatedDateProperty(descriptor.GetValueType());
                if (createdProperty != null)
                    createdProperty.SetValue(descriptor.GetMetadataValue(), DateTime.Now, null);

                PropertyInfo modifiedProperty = GetModifiedDateProperty(descriptor.GetValueType());
                if (modifiedProperty != null)
                    modifiedProperty.SetValue(descriptor.GetMetadataValue(), DateTime.Now, null);

                // The identity is generated after the BeforeInsert triggers and the date stamps,
                // so those triggers still see the key as 0.
                id = GetNextIdentity(descriptor.GetValueType());

                // SetValue needs the boxed value to match an int key's type; Convert.ToInt32
                // throws OverflowException once the counter passes int.MaxValue.
                if (keyProperty.PropertyType == typeof(int))
                    keyProperty.SetValue(descriptor.GetMetadataValue(), Convert.ToInt32(id), null);
                else
                    keyProperty.SetValue(descriptor.GetMetadataValue(), id, null);

                if (insertFlagProperty != null)
                    insertFlagProperty.SetValue(descriptor.GetMetadataValue(), false, null);

                InsertEntity(descriptor, id);
            }
            else if (id > 0)
            {
                FireTriggers(descriptor.GetValueType(), descriptor.GetMetadataValue(), TriggerAction.BeforeUpdate);

                PropertyInfo modifiedProperty = GetModifiedDateProperty(descriptor.GetValueType());
                if (modifiedProperty != null)
                    modifiedProperty.SetValue(descriptor.GetMetadataValue(), DateTime.Now, null);

                // UpdateEntity runs only when IsNewRecord returns true for the entity; in either
                // case the descriptor flag is cleared afterwards.
                bool isNewRecord = IsNewRecord(descriptor.GetMetadataValue());
                if (isNewRecord)
                {
                    if (insertFlagProperty != null)
                        insertFlagProperty.SetValue(descriptor.GetMetadataValue(), false, null);
                    UpdateEntity(descriptor, id);
                }
                descriptor.SetFlag(false);
            }
            else
                throw new NinjaDbProException(IgnoreColumnAttribute.DecodeString(7, 1236365172, '\u0014'), new object[] { });

            // On every path that does not throw, the descriptor's offset is set to the entity id
            // and the type's cached indexes are invalidated.
            descriptor.SetOffset(id);
            context.Indexes.InvalidateTable(descriptor.GetValueType());
        }
		
		/// <summary>
		/// Per-type counters live in identityCounters. The first call for a type seeds its counter
		/// from the highest stored primary key, and later calls only increment it. Example: stored
		/// keys {3, 7} give 8, and the next call gives 9; a registered type with no keys gives 1.
		/// </summary>
		private long GetNextIdentity(Type type)//gets next auto id for the type
		{
            if (identityCounters.ContainsKey(type))
            {
                return ++identityCounters[type];
            }
            else if (context.TypeIds.ContainsKey(type))
            {
                Indexing.IIndex2 pageIndex = GetOrLoadPageIndex(storageStream);

                List<long> keys = pageIndex.GetPrimaryKeys(context.TypeIds[type]);
                
                long nextId = keys.Count == 0 ? 1 : keys.Max() + 1;

                identityCounters.Add(type, nextId);
                return nextId;

            }
            else
            {
                // A type missing from TypeIds has no stored rows, so it is registered and its
                // counter starts at 1.
                RegisterTypeInSchema(type);
                identityCounters.Add(type, 1);
                return 1;
            }          
        }

        /// <summary>
        /// Gives a new type the id one above the largest existing id (1 when TypeIds is empty),
        /// then calls RewriteDatabaseFile(false). Types already present return at once, so the
        /// rewrite happens only on first registration.
        /// </summary>
        private void RegisterTypeInSchema(Type type)
        {
            if (context.TypeIds.ContainsKey(type))
                return;

            int maxTypeId = 0;
            foreach (int typeId in context.TypeIds.Values)
            {
                if (typeId > maxTypeId)
                    maxTypeId = typeId;
            }

            context.TypeIds.Add(type, maxTypeId + 1);
            RewriteDatabaseFile(false); 
        }
        
		/// <summary>
		/// Encrypts first and compresses second when both are selected. ReadRecord undoes this by
		/// decompressing before decrypting, so the two orders must stay mirrored. The salt, key
		/// size and block size are copied onto the shared encryption object on each call, so
		/// changes to those properties apply to the next write.
		/// </summary>
		private byte[] EncodeForStorage(byte[] data)
        {
            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                // Encrypted formats require a password; the check runs before any bytes are
                // changed.
                if (string.IsNullOrEmpty(EncryptionPassword))
                    throw new NinjaDbProException(Indexing.ColumnMetadata.DecodeString(null, 1, 889424624), new object[]{});
            
                encryption.Salt = EncryptionSalt;
                encryption.KeySize = EncryptionKeySize;
                encryption.BlockSize = EncryptionBlockSize;

                data = encryption.EncryptBytes(data, EncryptionPassword);
            
            }

            if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
                data = compression.CompressBytes(data);
        
            return data;
        }

		/// <summary>
		/// Overwrites the record at offset when the new bytes fit the old slot, then gives back the
		/// leftover space. The leftover is merged into a Padding block (indexed records only) or a
		/// Free block that starts right after the slot; otherwise it becomes a new Free block.
		/// Example: offset 1000, slot 120, record 100 with no neighbour adds Free(1100, 20); with
		/// Free(1120, 30) present, the result is Free(1100, 50).
		/// </summary>
		private void WriteRecordInPlace(IStorageStream stream, long offset, byte[] data, int recordLength, int availableLength, bool indexed)
        {
            stream.Seek(offset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteByteArray(stream, data);
        
            //Not a perfect fit
            if (recordLength < availableLength)
            {
                Indexing.CharData followingBlock = null;
              
                if (indexed)
                    followingBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Padding, offset + availableLength);

                if (!(followingBlock is Indexing.CharData))
                    followingBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Free, offset + availableLength);

                if (!(followingBlock is Indexing.CharData))
                {
                    Indexing.CharData remainder = new Indexing.CharData(Indexing.BlockKind.Free, offset + recordLength, availableLength - recordLength);
                    context.FreeBlocks.Add(remainder);
                }
                else
                {
                    context.FreeBlocks.Remove(followingBlock);
                    long newOffset = followingBlock.GetOffset() - (availableLength - recordLength);
                    long newLength = followingBlock.GetLength() + availableLength - recordLength;
                    Indexing.CharData merged = new Indexing.CharData(followingBlock.GetKind(), newOffset, newLength);
                    context.FreeBlocks.Add(merged);
                }

                // Inside a transaction, the Transaction block at this offset is shrunk to the new
                // record length.
                if (IsTransactionOpen)
                {
                    Indexing.CharData pendingBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Transaction, offset);

                    if (pendingBlock is Indexing.CharData)
                    {
                        context.FreeBlocks.Remove(pendingBlock);
                        Indexing.CharData resized = new Indexing.CharData(pendingBlock.GetKind(), pendingBlock.GetOffset(), recordLength);
                        context.FreeBlocks.Add(resized);
                    }
                }
            }
        }

		/// <summary>
		/// Tries to grow a record that no longer fits its slot by using adjacent space, in this
		/// order: a Padding block after it (indexed only), a Free block ending at its start, a Free
		/// block after it, then both Free neighbours together. Returns false with newOffset 0 when
		/// none is large enough, and WriteRecord then appends.
		/// </summary>
		private bool TryWriteIntoFreeBlock(IStorageStream stream, long offset, byte[] data, int recordLength, int availableLength, bool indexed, out long newOffset)
        {
            Indexing.CharData pendingBlock = null;

            // The record's Transaction block, if any, is passed along so whichever path succeeds
            // can move it and resize it to the new placement.
            if (IsTransactionOpen)
                pendingBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Transaction, offset);

            if (indexed && TryReuseFollowingBlock(stream, offset, data, recordLength, availableLength, pendingBlock, out newOffset))
                return true;

            Indexing.CharData previousBlock = context.FreeBlocks.FindEndingAt(Indexing.BlockKind.Free, offset);

            if (TryWriteIntoPreviousBlock(stream, previousBlock, offset, data, recordLength, availableLength, pendingBlock, out newOffset))
                return true;

            Indexing.CharData nextBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Free, offset + availableLength);

            if (TryWriteIntoNextBlock(stream, nextBlock, offset, data, recordLength, availableLength, pendingBlock, out newOffset))
                return true;

           return TryWriteIntoMergedBlocks(stream, previousBlock, nextBlock, data, recordLength, availableLength, pendingBlock, out newOffset);
        }

		/// <summary>
		/// Keeps the record at offset and extends it into the Padding block that starts at the slot
		/// end. Example: offset 1000, slot 100, Padding(1100, 16) and record 110 leave
		/// Padding(1110, 6); a 116-byte record uses the whole block.
		/// </summary>
		private bool TryReuseFollowingBlock(IStorageStream stream, long offset, byte[] data, int recordLength, int availableLength, Indexing.CharData pendingBlock, out long newOffset)
        {
            newOffset = 0;
            Indexing.CharData paddingBlock = context.FreeBlocks.FindStartingAt(Indexing.BlockKind.Padding, offset + availableLength);

            if (paddingBlock == null) return false;

            if (paddingBlock.GetLength() + availableLength >= recordLength)
            {
                newOffset = offset;

                stream.Seek(newOffset, SeekOrigin.Begin);
                stream.WriteByte((byte)DataFormat);
                WriteByteArray(stream, data);

                context.FreeBlocks.Remove(paddingBlock);

                if (paddingBlock.GetLength() + availableLength > recordLength)
                {
                    long remainderOffset = paddingBlock.GetOffset() + recordLength - availableLength;
                    long remainderLength = paddingBlock.GetLength() - (recordLength - availableLength);
                    Indexing.CharData remainder = new Indexing.CharData(paddingBlock.GetKind(), remainderOffset, remainderLength);
                    context.FreeBlocks.Add(remainder);
                }

                if (pendingBlock != null)
                {
                    context.FreeBlocks.Remove(pendingBlock);

                    Indexing.CharData resized = new Indexing.CharData(pendingBlock.GetKind(), newOffset, recordLength);
                    context.FreeBlocks.Add(resized);
                }
                return true;
            }
            // When the padding is too small, it is handed to CoalesceFreeSpace before the caller
            // tries the other neighbours.
            CoalesceFreeSpace(paddingBlock);
            return false;
        }

		/// <summary>
		/// Moves the record start back into the Free block that ends at offset, so the record ends
		/// where the old slot ended. Example: offset 1000, slot 100, record 130 and Free(950, 50)
		/// write at 970 and leave Free(950, 20).
		/// </summary>
		private bool TryWriteIntoPreviousBlock(IStorageStream stream, Indexing.CharData previousBlock, long offset, byte[] data, int recordLength, int availableLength, Indexing.CharData pendingBlock, out long newOffset)
        {
            newOffset = 0;
            if (previousBlock == null || (previousBlock.GetLength() + availableLength) < recordLength)
                return false;

            newOffset = offset - (recordLength - availableLength);
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteByteArray(stream, data);

            context.FreeBlocks.Remove(previousBlock);

            if ((previousBlock.GetLength() + availableLength) > recordLength)
            {
                long remainderLength = (previousBlock.GetLength() - (recordLength - availableLength));
                Indexing.CharData remainder = new Indexing.CharData(previousBlock.GetKind(), previousBlock.GetOffset(), remainderLength);
                context.FreeBlocks.Add(remainder);
            }

            if (pendingBlock != null)
            {
                context.FreeBlocks.Remove(pendingBlock);

                Indexing.CharData moved = new Indexing.CharData(pendingBlock.GetKind(), newOffset, recordLength);
                context.FreeBlocks.Add(moved);
            }

            return true;
        }

		/// <summary>
		/// Keeps the start at offset and extends into the Free block that begins at the slot end.
		/// Example: slot 1000..1100, record 130 and Free(1100, 50) leave Free(1130, 20).
		/// </summary>
		private bool TryWriteIntoNextBlock(IStorageStream stream, Indexing.CharData nextBlock, long offset, byte[] data, int recordLength, int availableLength, Indexing.CharData pendingBlock, out long newOffset)
        {
            newOffset = 0;
            if (nextBlock == null || (nextBlock.GetLength() + availableLength) < recordLength)
                return false;

            newOffset = offset;
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteByteArray(stream, data);

            context.FreeBlocks.Remove(nextBlock);

            if ((nextBlock.GetLength() + availableLength) > recordLength)
            {
                long remainderOffset = nextBlock.GetOffset() + recordLength - availableLength;
                long remainderLength = nextBlock.GetLength() - (recordLength - availableLength);
                Indexing.CharData remainder = new Indexing.CharData(nextBlock.GetKind(), remainderOffset, remainderLength);
                context.FreeBlocks.Add(remainder);
            }

            if (pendingBlock != null)
            {
                context.FreeBlocks.Remove(pendingBlock);

                Indexing.CharData resized = new Indexing.CharData(pendingBlock.GetKind(), newOffset, recordLength);
                context.FreeBlocks.Add(resized);
            }

            return true;
        }

		/// <summary>
		/// Used when neither neighbour alone is large enough: the record starts at the previous
		/// block and runs through the old slot into the next block. Example: Free(980, 20), slot
		/// 1000..1100, Free(1100, 30) and record 140 write at 980, end at 1120 and leave Free(1120,
		/// 10).
		/// </summary>
		private bool TryWriteIntoMergedBlocks(IStorageStream stream, Indexing.CharData previousBlock, Indexing.CharData nextBlock, byte[] data, int recordLength, int availableLength, Indexing.CharData pendingBlock, out long newOffset)
        {
            newOffset = 0;
            if (previousBlock == null || nextBlock == null || ((previousBlock.GetLength() + nextBlock.GetLength() + availableLength) < recordLength))
                return false;

            newOffset = previousBlock.GetOffset();
            stream.Seek(newOffset, SeekOrigin.Begin);
            stream.WriteByte((byte)DataFormat);
            WriteByteArray(stream, data);

            context.FreeBlocks.Remove(previousBlock);
            context.FreeBlocks.Remove(nextBlock);

            // The previous block is filled completely, so any remainder lies at the tail of the
            // next block.
            if ((previousBlock.GetLength() + nextBlock.GetLength() + availableLength) > recordLength)
            {
                long remainderOffset = (nextBlock.GetOffset() + recordLength - availableLength - previousBlock.GetLength());
                long remainderLength = (nextBlock.GetLength() - (recordLength - availableLength - previousBlock.GetLength()));
                Indexing.CharData remainder = new Indexing.CharData(nextBlock.GetKind(), remainderOffset, remainderLength);
                context.FreeBlocks.Add(remainder);
            }

            if (pendingBlock != null)
            {
                context.FreeBlocks.Remove(pendingBlock);

                Indexing.CharData moved = new Indexing.CharData(pendingBlock.GetKind(), newOffset, recordLength);
                context.FreeBlocks.Add(moved);
            }

            return true;
        }

		/// <summary>
		/// Places a record in the Free block that FindFit returns for the needed length, or at the
		/// end of the stream, and returns the start offset. Indexed records reserve IndexPadding
		/// extra bytes so a later, larger version can grow through TryReuseFollowingBlock. Example:
		/// a 100-byte record with IndexPadding 16 needs 116 bytes and registers Padding(offset +
		/// 100, 16).
		/// </summary>
		private long AppendRecord(IStorageStream stream, byte[] data, int recordLength, bool indexed)
        {
            if (indexed)
                recordLength = recordLength + IndexPadding;

            long offset;

            Indexing.CharData freeBlock = context.FreeBlocks.FindFit(Indexing.BlockKind.Free, recordLength);

            if (freeBlock == null)
            {
                // Seeking is skipped when the stream already sits at its end.
                if (stream.Length == stream.Position)
                    offset = stream.Position;
                else
                    offset = stream.Seek(0, SeekOrigin.End);
            }
            else
            {
                offset = stream.Seek(freeBlock.GetOffset(), SeekOrigin.Begin);

                context.FreeBlocks.Remove(freeBlock);

                // Space beyond the record (its padding included) goes back as a Free block
                // directly after it.
                if (freeBlock.GetLength() > recordLength)
                {
                    Indexing.CharData remainder = new Indexing.CharData(freeBlock.GetKind(), freeBlock.GetOffset() + recordLength, freeBlock.GetLength() - recordLength);
                    context.FreeBlocks.Add(remainder);
                }
            }

            stream.WriteByte((byte)DataFormat);
            WriteByteArray(stream, data);

            // The Transaction block marks space written while the transaction is open; for indexed
            // records, its length includes the padding.
            if (IsTransactionOpen)
            {
                Indexing.CharData pendingBlock = new Indexing.CharData(Indexing.BlockKind.Transaction, offset, recordLength);
                context.FreeBlocks.Add(pendingBlock);
            }
         
            //calc index padding for updates to existing records
            if (indexed && IndexPadding > 0)
            {
                // Padding goes right after the record and is tracked as a Padding block, which
                // WriteRecordInPlace and TryReuseFollowingBlock look up at the slot end.
                WritePadding(stream, IndexPadding);
                Indexing.CharData paddingBlock = new Indexing.CharData(Indexing.BlockKind.Padding, offset + recordLength - IndexPadding, IndexPadding);
                context.FreeBlocks.Add(paddingBlock);
            }

            return offset;
        }

		/// <summary>
		/// For an existing record, the stream must already be positioned at its start, because that
		/// position is taken as the offset. The record is rewritten in place or grown into
		/// neighbours only when no transaction is open or ContainsOffset accepts the offset.
		/// Otherwise, and for new records, it is appended. Returns the offset where the bytes now
		/// live.
		/// </summary>
		private long WriteRecord(IStorageStream stream, byte[] data, bool isNew, bool indexed)
        {
            data = EncodeForStorage(data);
            int recordLength = GetRecordLength(data);

            if (!isNew)
            {
                long offset = stream.Position;
                int availableLength = GetRecordSize(stream, offset);

                // The cached size for this offset is dropped because the record about to be
                // written may change it.
                if (context.RecordSizes.ContainsKey(offset))
                    context.RecordSizes.Remove(offset);

                if (!IsTransactionOpen || ContainsOffset(offset))
                {
                    if (recordLength <= availableLength)
                    {
                        WriteRecordInPlace(stream, offset, data, recordLength, availableLength, indexed);
                        return offset; //Done!
                    }

                    if (TryWriteIntoFreeBlock(stream, offset, data, recordLength, availableLength, indexed, out offset))
                        return offset; //Done!
                }
            }

            return AppendRecord(stream, data, recordLength, indexed);
        }

		/// <summary>
		/// Decodes with the format byte stored in the record rather than the current DataFormat, so
		/// records written under another format still read back.
		/// </summary>
		private byte[] ReadRecord(IStorageStream stream)
		{
            EncodingFormat format = (EncodingFormat)stream.ReadByte();
            byte[] data = ReadByteArray(stream);

            //Always decompress first
            if (format == EncodingFormat.Compressed || format == EncodingFormat.EncryptedAndCompressed)
                data = compression.DecompressBytes(data);

            //Decrypt
            if (format == EncodingFormat.Encrypted || format == EncodingFormat.EncryptedAndCompressed)
            {
                encryption.Salt = EncryptionSalt;
                encryption.KeySize = EncryptionKeySize;
                encryption.BlockSize = EncryptionBlockSize;

                data = encryption.DecryptBytes(data, EncryptionPassword);
            }

            return data;
        }

		/// <summary>
		/// Returns the byte span of the record at offset and caches it in context.RecordSizes. On a
		/// cache miss, reading the size moves the stream position.
		/// </summary>
		private int GetRecordSize(IStorageStream stream, long offset)
        {
            if (context.RecordSizes.ContainsKey(offset))
            {
                return context.RecordSizes[offset];
            }
            else
            {
                stream.Seek(offset, SeekOrigin.Begin);
                int size = ReadRecordSize(stream);

                context.RecordSizes.Add(offset, size);
                return size;
            }
        }

		private int ReadRecordSize(IStorageStream stream)
        {
            // Skips the format byte, which is counted as the leading 1.
            stream.ReadByte();
            return 1 + GetStreamBlockSize(stream);
        }

		/// <summary>
		/// Uses the same layout as ReadRecordSize (one format byte plus the encoded byte-array
		/// block), so sizes computed on write and on read compare directly.
		/// </summary>
		private static int GetRecordLength(byte[] data)
        {
            return 1 + GetByteArrayBlockSize(data);
        }

		#endregion
		#region Properties

		/// <summary>
		/// Collects the fields that carry ForeignKeyAttribute, ignoring inherited attributes, and
		/// pairs each with the Relationship of its first attribute. The list is cached per type
		/// under the cache lock, empty lists included, so the reflection scan runs once per type.
		/// </summary>
		private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type type) 
        {
            //If we found this type before, return the cached value
            lock (fieldRelationshipCache)
            {
                if (fieldRelationshipCache.ContainsKey(type))
                    return fieldRelationshipCache[type];

                List<KeyValuePair<FieldInfo, Relationship>> result = new List<KeyValuePair<FieldInfo, Relationship>>();

                foreach (FieldInfo field in GetCachedFields(type))
                {
                    ForeignKeyAttribute[] attributes = field.GetCustomAttributes(typeof (ForeignKeyAttribute), false) as ForeignKeyAttribute[];

                    if (attributes != null && attributes.Length > 0)
                        result.Add(new KeyValuePair<FieldInfo, Relationship>(field, attributes[0].Relationship));
                }

                fieldRelationshipCache.Add(type, result);
                return result;
            }
        }

		/// <summary>
		/// Same as GetForeignKeyFields, but for properties, with results cached in
		/// foreignKeyPropertyCache.
		/// </summary>
		private static IEnumerable<KeyValuePair<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
        {
            //If we found this type before, return the cached value
            lock (foreignKeyPropertyCache)
            {
                if (foreignKeyPropertyCache.ContainsKey(type))
                    return foreignKeyPropertyCache[type];

                List<KeyValuePair<PropertyInfo, Relationship>> result = new List<KeyValuePair<PropertyInfo, Relationship>>();

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    ForeignKeyAttribute[] attributes = property.GetCustomAttributes(typeof (ForeignKeyAttribute), false) as ForeignKeyAttribute[];

                    if (attributes != null && attributes.Length > 0)
                        result.Add(new KeyValuePair<PropertyInfo, Relationship>(property, attributes[0].Relationship));
                }

                foreignKeyPropertyCache.Add(type, result);
                return result;
            }
        }

		/// <summary>
		/// Resolves the key property in this order: cached value, a property with
		/// PrimaryKeyAttribute, then a naming convention. Both helpers add to keyPropertyCache
		/// themselves and run under this lock. Misses are not cached, so a type without a key
		/// throws, with its name in the message, on every call.
		/// </summary>
		internal static PropertyInfo GetPrimaryKeyProperty(Type type)
        {
            lock (keyPropertyCache)
            {
                if (keyPropertyCache.ContainsKey(type))
                    return keyPropertyCache[type];

                if (HasPrimaryKeyAttribute(type))
                    return keyPropertyCache[type];

                if (HasIdConventionKey(type))
                    return keyPropertyCache[type];
            }

            throw new NinjaDbProException(Indexing.IndexManager.DecodeString(null, 1L, 1332918246, 5), new object[] { type.Name });
		}

		/// <summary>
		/// Takes the first property that has PrimaryKeyAttribute, whatever its type; it writes
		/// keyPropertyCache, so callers must hold that cache's lock.
		/// </summary>
		private static bool HasPrimaryKeyAttribute(Type type)
        {
			foreach (PropertyInfo property in GetCachedProperties(type))
				if (property.GetCustomAttributes(typeof(PrimaryKeyAttribute), false).Length > 0) {
					keyPropertyCache.Add(type, property);
					return true;
				}
			return false;
        }

		/// <summary>
		/// Matches four candidate names, two of them built from the type name plus a suffix, and
		/// accepts only int or long properties. A matching name with another type is skipped and
		/// the search continues.
		/// </summary>
		private static bool HasIdConventionKey(Type type)
        {
			foreach (PropertyInfo property in GetCachedProperties(type)) {
				if (property.Name == NinjaDbProException.DecodeMessage(820315728, ':', 0, 13L)
                    || property.Name == SchemaClass.DecodeString(5, 27, 1759143112)
                    || property.Name == type.Name + NinjaDbProException.DecodeMessage(820315731, '×', 3, 9L)
                    || property.Name == type.Name + SchemaClass.DecodeString(3, 31, 1759143118)) {
					if (property.PropertyType == typeof(int) || property.PropertyType == typeof(long)) {
						keyPropertyCache.Add(type, property);
						return true;
					}
				}
			}
			return false;
        }
        
		/// <summary>
		/// Finds a creation date property by name, skipping properties marked with
		/// DisableAutoAttribute (inherited attributes counted) and properties not typed DateTime or
		/// DateTime?. A null result is cached as well, so the scan runs once per type.
		/// </summary>
		private static PropertyInfo GetCreatedDateProperty(Type type)
        {
            lock (createdDateCache)
            {
                if (createdDateCache.ContainsKey(type))
                    return createdDateCache[type];

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    if (property.Name == IgnoreColumnAttribute.DecodeString(5, 1236365177, '¢'))
                    {
                        if (property.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                            {
                                createdDateCache.Add(type, property);
                                return property;
                            }
                        }
                    }
                }
                createdDateCache.Add(type, null);
                return null;
            }
        }
        
		/// <summary>
		/// Follows the same rules as GetCreatedDateProperty with a different name; SaveEntity
		/// stamps this property on both insert and update.
		/// </summary>
		private static PropertyInfo GetModifiedDateProperty(Type type)
        {
            lock (modifiedDateCache)
            {
                if (modifiedDateCache.ContainsKey(type))
                    return modifiedDateCache[type];

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    if (property.Name == SchemaClass.DecodeString(3, 15, 1759143109))
                    {
                        if (property.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (property.PropertyType == typeof(DateTime) || property.PropertyType == typeof(DateTime?))
                            {
                                modifiedDateCache.Add(type, property);
                                return property;                                
                            }
                        }
                    }
                }
                modifiedDateCache.Add(type, null);
                return null;
            }
        }
        
		/// <summary>
		/// Finds a bool or bool? property by name under the same DisableAutoAttribute rule and
		/// caches the result, null included, in childPropertyCache.
		/// </summary>
		private static PropertyInfo GetSoftDeleteProperty(Type type)
        {
            lock (childPropertyCache)
            {
                if (childPropertyCache.ContainsKey(type))
                    return childPropertyCache[type];

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    if (property.Name == MaxLengthAttribute.DecodeString(null, 0, 2043791923))
                    {
                        if (property.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
                            {
                                childPropertyCache.Add(type, property);
                                return property;
                            }
                        }
                    }
                }
                childPropertyCache.Add(type, null);
                return null;
            }
        }

		/// <summary>
		/// Finds a bool or bool? property by name. SaveEntity sets it to false on each insert and
		/// on updates where IsNewRecord holds. The result, null included, is cached in
		/// counterPropertyCache.
		/// </summary>
		private static PropertyInfo GetInsertFlagProperty(Type type)
        {
            lock (counterPropertyCache)
            {
                if (counterPropertyCache.ContainsKey(type))
                    return counterPropertyCache[type];

                foreach (PropertyInfo property in GetCachedProperties(type))
                {
                    if (property.Name == Indexing.ColumnMetadata.DecodeString(null, 6, 889424621))
                    {
                        if (property.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (property.PropertyType == typeof(bool) || property.PropertyType == typeof(bool?))
                            {
                                counterPropertyCache.Add(type, property);
                                return property;
                            }
                        }
                    }
                }
                counterPropertyCache.Add(type, null);
                return null;
            }
        }
        
		#endregion
        #endregion
    }
}

/*
 * Maps entity types onto record storage and writes serialized records into a data stream while
 * tracking the stream's unused space. Per-type reflection lookups for the key, foreign keys,
 * timestamp and flag properties are each cached in a static dictionary under a lock. SaveRow
 * stamps the entity and assigns an id through NextId, then hands off to InsertRow or UpdateRecord.
 * InsertRow serializes the entity and places it with WriteRecordData. That method reuses an
 * existing slot or adjacent free space when it can, and otherwise appends through WriteNewRecord.
 * bulkBuffer records every free, padding and pending region, and each placement step adjusts those
 * entries so they keep matching the stream.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.IO;
using KellermanSoftware.Serialization;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using Caching;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Ninja database class
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {

        #region Property Functions

        
        /// <summary>
        /// Returns each property of t that carries a ForeignKeyAttribute, paired with the
        /// Relationship of its first such attribute; inherited attributes are not checked.
        /// </summary>
        private static IEnumerable<KeyValuePair<PropertyInfo,Relationship>> GetForeignKeys(Type t)
        {
            // The whole look-up-or-build step runs under the cache lock, so two threads cannot
            // both add the same type.
            lock (foreignKeyCache)
            {
                if (foreignKeyCache.ContainsKey(t))
                    return foreignKeyCache[t];

                var childProperties = new List<KeyValuePair<PropertyInfo, Relationship>>();
                foreach (PropertyInfo info in GetCachedProperties(t))
                {
                    ForeignKeyAttribute[] att = info.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
                    if (att != null && att.Length > 0)
                    {
                        childProperties.Add(new KeyValuePair<PropertyInfo, Relationship>(info, att[0].Relationship));
                    }
                }

                // A type with no foreign keys is cached as an empty list, so later calls skip
                // reflection for it too.
                foreignKeyCache.Add(t, childProperties);
                return childProperties;
            }
        }

        /// <summary>
        /// Resolves the key property of t. A property marked with PrimaryKeyAttribute takes
        /// precedence over the naming rule in FindIdentityKey, and within each rule the first match
        /// in GetCachedProperties order wins.
        /// </summary>
        internal static PropertyInfo GetPrimaryKey(Type t)
        {
            lock (keyPropertyCache)
            {
                if (keyPropertyCache.ContainsKey(t))
                    return keyPropertyCache[t];

                // Both Find helpers add to keyPropertyCache themselves without taking the lock, so
                // they depend on being called from inside this lock.
                if (FindPrimaryKeyAttribute(t))
                    return keyPropertyCache[t];

                if (FindIdentityKey(t))
                    return keyPropertyCache[t];

                // A type without a key is not cached, so each call on such a type scans its
                // properties again before throwing.
                throw new NinjaDbProException(IgnoreColumnAttribute.GetCachedString(93572368, 4, typeof(Schema)), t.Name);

            }
        }

        /// <summary>
        /// Stores the first property that carries PrimaryKeyAttribute into keyPropertyCache and
        /// reports whether one was found; inherited attributes are ignored.
        /// </summary>
        private static bool FindPrimaryKeyAttribute(Type t)
        {
            foreach (PropertyInfo info in GetCachedProperties(t))
            {
                if (info.GetCustomAttributes(typeof (PrimaryKeyAttribute), false).Length > 0)
                {
                    keyPropertyCache.Add(t, info as PropertyInfo);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Falls back to a naming rule. The property name must equal one of two fixed names, or the
        /// type name followed by one of two fixed suffixes, and the property must be int or long.
        /// Only int and long are accepted here because SaveRow writes generated ids back as one of
        /// these two types.
        /// </summary>
        private static bool FindIdentityKey(Type t)
        {
            foreach (PropertyInfo info in GetCachedProperties(t))
            {
                if ((info.Name == NotNullAttribute.DecodeString(null, 1606787638, 5, null)
                    || info.Name == NotNullAttribute.DecodeString(null, 1606787636, 0, null)
                    || info.Name == t.Name + NotNullAttribute.DecodeString(null, 1606787637, 6, null)
                    || info.Name == t.Name + NotNullAttribute.DecodeString(null, 1606787633, 5, null)) && (((PropertyInfo) info).PropertyType == typeof (int)
                    || ((PropertyInfo) info).PropertyType == typeof (long)))
                {
                        keyPropertyCache.Add(t, info as PropertyInfo);
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the property that SaveRow stamps with DateTime.Now on insert. It must have a fixed
        /// name, must not carry DisableAutoAttribute (inherited attributes count here), and must be
        /// DateTime or DateTime?.
        /// </summary>
        private static PropertyInfo GetCreatedDateProperty(Type t)
        {
            lock (createdDateCache)
            {
                if (createdDateCache.ContainsKey(t))
                    return createdDateCache[t];

                foreach (PropertyInfo info in GetCachedProperties(t))
                {

                    if (info.Name == NinjaDbProException.GetPooledString(8, 5, 1769833769, 1) && info.GetCustomAttributes(typeof (DisableAutoAttribute), true).Length == 0)
                    {
                        if (((PropertyInfo) info).PropertyType == typeof (DateTime) ||
                            ((PropertyInfo) info).PropertyType == typeof (DateTime?))
                        {
                            createdDateCache.Add(t, info as PropertyInfo);
                            return info as PropertyInfo;
                        }
                    }
                }

                // A null result is cached as well, so types without the property are not scanned
                // again and still return null from the ContainsKey branch.
                createdDateCache.Add(t, null);
            }

            return null;
        }


        /// <summary>
        /// Works the same way as GetCreatedDateProperty with a different fixed name. SaveRow stamps
        /// the property it returns on both inserts and updates.
        /// </summary>
        private static PropertyInfo GetModifiedDateProperty(Type t)
        {
            lock (modifiedDateCache)
            {
                if (modifiedDateCache.ContainsKey(t))
                    return modifiedDateCache[t];

                foreach (PropertyInfo info in GetCachedProperties(t))
                {

                    if (info.Name == NotNullAttribute.DecodeString(null, 1606787643, 2, null) &&  info.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (((PropertyInfo) info).PropertyType == typeof (DateTime) ||
                            ((PropertyInfo) info).PropertyType == typeof (DateTime?))
                        {
                            modifiedDateCache.Add(t, info as PropertyInfo);
                            return info as PropertyInfo;
                        }
                    }
                }

                modifiedDateCache.Add(t, null);
            }


            return null;
        }

        /// <summary>
        /// Finds a bool or bool? property with a fixed name and no DisableAutoAttribute. Both the
        /// result and a null are stored in childKeyCache under that dictionary's lock.
        /// </summary>
        private static PropertyInfo GetDeletedFlagProperty(Type t)
        {
            lock (childKeyCache)
            {
                if (childKeyCache.ContainsKey(t))
                    return childKeyCache[t];

                foreach (PropertyInfo info in GetCachedProperties(t))
                {
                    if (info.Name == IgnoreColumnAttribute.GetCachedString(93572476, 0, typeof(RelationIndex.ReferenceMatcher)) &&
                        info.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (((PropertyInfo)info).PropertyType == typeof(bool) ||
                            ((PropertyInfo)info).PropertyType == typeof(bool?))
                        {
                            childKeyCache.Add(t, info as PropertyInfo);
                            return info as PropertyInfo;
                        }
                    }
                }

                childKeyCache.Add(t, null);
            }

            return null;
        }

        /// <summary>
        /// Finds a bool or bool? property with a fixed name and no DisableAutoAttribute. SaveRow
        /// sets the property it returns to false before each insert or update.
        /// </summary>
        private static PropertyInfo GetActiveFlagProperty(Type t)
        {
            lock (activeFlagCache)
            {
                if (activeFlagCache.ContainsKey(t))
                    return activeFlagCache[t];

                foreach (PropertyInfo info in GetCachedProperties(t))
                {
                    if (info.Name == RecordConstraintValidator.DecodeString('µ', 10, 7, 2029131018) &&
                        info.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (((PropertyInfo)info).PropertyType == typeof(bool) ||
                            ((PropertyInfo)info).PropertyType == typeof(bool?))
                        {
                            activeFlagCache.Add(t, info as PropertyInfo);
                            return info as PropertyInfo;
                        }
                    }
                }

                // Caching null here means a type without this flag costs one reflection pass in
                // total.
                activeFlagCache.Add(t, null);
            }

            return null;
        }

        /// <summary>
        /// Hands out the next numeric id for t. schema.SizeByType holds the last id issued per
        /// type, and NextId takes no lock of its own.
        /// </summary>
        private Int64 NextId(Type t)
        {

            // When the type has already been seen since load, the id is simply incremented. For
            // example, a stored value of 8 becomes 9, and 9 is returned.
            if (schema.SizeByType.ContainsKey(t))
            {
                schema.SizeByType[t]++;
                return schema.SizeByType[t];
            }

            // On first use of a known table, the highest stored key is found and the next id is
            // one above it. For keys {3, 7, 5} the result is 8, and an empty table gives 1.
            if (tableIds.ContainsKey(t))
            {
                List<Int64> indexList = LoadTable(storageStream).GetLinkedKeys(tableIds[t]);
                Int64 value = indexList.Count == 0 ? 1 : indexList.Max() + 1;
                schema.SizeByType.Add(t, value);
                return value;
            }

            // A type with no table yet is registered first, which also writes the database, and
            // its ids start at 1.
            EnsureTypeRegistered(t);
            schema.SizeByType.Add(t, 1);
            return 1;
        }


        /// <summary>
        /// Gives t a table id one above the largest existing id. With ids {1, 2, 4} the new id is
        /// 5, and with no tables it is 1. The database is written at once so the new mapping is
        /// stored.
        /// </summary>
        private void EnsureTypeRegistered(Type t)
        {
            if (tableIds.ContainsKey(t))
            {
                return;
            }

            int maxValue = 0;
            foreach(int value in tableIds.Values)
            {
                if( value > maxValue)
                {
                    maxValue = value;
                }
            }
            tableIds.Add(t, maxValue + 1);

            WriteDatabase(false);
        }

        /// <summary>
        /// Turns serialized bytes into the on-disk form for the current DataFormat. Encryption
        /// comes first and compression second; DecodeData undoes the two steps in reverse order.
        /// </summary>
        private byte[] EncodeData(byte[] input)
        {
            // Asking for an encrypted format without a password throws before any bytes are
            // changed.
            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                if (string.IsNullOrEmpty(EncryptionPassword))
                {
                    throw new NinjaDbProException(IgnoreColumnAttribute.GetCachedString(93572460, 4, typeof(IndexManager.IndexNameFilter)));
                }

                // The current salt, key size and block size are copied onto the shared encryptor
                // before every call, so later changes to these settings apply to the next write.
                schema.Encryption.Salt= EncryptionSalt;
                schema.Encryption.KeySize = EncryptionKeySize;
                schema.Encryption.BlockSize = EncryptionBlockSize;
                input = schema.Encryption.EncryptBytes(input, EncryptionPassword);
            }

            if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                input = compression.CompressBytes(input);
            }

            return input;

        }

        /// <summary>
        /// Rewrites a record at its own offset when the new encoding fits in the old slot. Any
        /// leftover tail is given back as free space so the free map stays consistent with the
        /// stream.
        /// </summary>
        private void WriteInPlace(IStorageStream stream, long overallOffset, byte[] serializedObject, int byteCount, int recordSize, bool isIndexNumber)
        {
            stream.Seek(overallOffset, SeekOrigin.Begin);

            // Layout of every record: one format byte, then the length-prefixed payload.
            // GetEncodedSize and ReadRecordHeaderSize both count that layout, so byteCount and
            // recordSize can be compared directly.
            stream.WriteByte((byte)DataFormat);
            WriteLengthPrefixed(stream,serializedObject);

            // When the sizes are equal nothing changes in bulkBuffer; only a shrinking record
            // leaves a gap to account for.
            if (byteCount < recordSize)
            {
                StorageEntry nextStreamReplacementRecord = null;
                //SEARCH FOR A REPLACEMENT RECORD WITH THE INDEX SIZE
                if (isIndexNumber)
                {
                    // Index records prefer to merge the gap into the Padding block that starts
                    // right after the old slot, and otherwise use an adjacent Free block.
                    nextStreamReplacementRecord = bulkBuffer.FindAt(BlockKind.Padding, overallOffset + recordSize);
                }

                if (nextStreamReplacementRecord == null)
                {
                    //If we can't use the index options look for a different replacement  
                    nextStreamReplacementRecord = bulkBuffer.FindAt(BlockKind.Free, overallOffset + recordSize);
                }

                //No replacement record so create one
                if (nextStreamReplacementRecord == null)
                {
                    // With no neighbour to merge into, the gap becomes a new Free entry. Example:
                    // a 50-byte slot at 100 rewritten with 30 bytes yields Free at 130 with size
                    // 20.
                    StorageEntry replacementRecord = new StorageEntry(BlockKind.Free, overallOffset + byteCount, recordSize - byteCount);
                    bulkBuffer.Add(replacementRecord);

                }
                else
                {

                    bulkBuffer.Remove(nextStreamReplacementRecord);
                    // The neighbour is grown backwards over the gap, with GetLength used as the
                    // entry's offset and GetPosition as its size. Example: slot at 100 of size 50,
                    // new size 30, neighbour at 150 of size 20 gives a block at 130 of size 40.
                    long newOverallRecordOffset = nextStreamReplacementRecord.GetLength() - (recordSize - byteCount);
                    long newOverallRecordSize = nextStreamReplacementRecord.GetPosition() + recordSize - byteCount;
                    StorageEntry newRecord = new StorageEntry(nextStreamReplacementRecord.GetArea(), newOverallRecordOffset, newOverallRecordSize);

                    bulkBuffer.Add(newRecord);
                }

                // Inside a transaction, the Pending entry for this offset keeps its offset but
                // takes the new, smaller size.
                if (IsTransactionOpen)
                {
                    //SEARCH FOR A RECORD THAT OUR OUR ORIGNAL RECORD IS POINTED TO AND UPDATE IT
                    var pointedToReference = bulkBuffer.FindAt(BlockKind.Pending, overallOffset);
                    if (pointedToReference != null)
                    {
                        bulkBuffer.Remove(pointedToReference);
                        StorageEntry newRecord = new StorageEntry(pointedToReference.GetArea(), pointedToReference.GetLength(), byteCount);
                        bulkBuffer.Add(newRecord);
                    }
                }
            }
        }

        /// <summary>
        /// Tries to fit a grown record by borrowing neighbouring space, in a fixed order. The first
        /// option is the padding after the slot (index records only), then the free block that ends
        /// where the slot starts, then the free block after the slot, and finally both free blocks
        /// together. A false result leaves newOffset at 0 so the caller falls back to
        /// WriteNewRecord.
        /// </summary>
        private bool WriteOverExistingRecord(IStorageStream stream, long overallOffset, byte[] serializedObject, int byteCount, int recordSize, bool isIndexNumber,out long newOffset )
        {
            //Search for a record that points to the overall offset
            StorageEntry pointedToReference = null;

            // The Pending entry for this offset, found only while a transaction is open, is handed
            // to each helper so it can move the pending marker to wherever the record lands.
            if (IsTransactionOpen)
            {
                pointedToReference = bulkBuffer.FindAt(BlockKind.Pending, overallOffset);
            }

            //See if we can write over the record where we are going
            if (isIndexNumber && TryOverwriteFreeSegment(stream, overallOffset, serializedObject, byteCount, recordSize, pointedToReference, out newOffset))
            {
                return true;
            }

            //See if we can fit before a previous record
            var followingRecord = bulkBuffer.FindEndingAt(BlockKind.Free, overallOffset);
            // followingRecord is the Free block ending exactly at overallOffset, so a hit means
            // the record can start earlier and keep its old end.
            if (TryExtendingFollowingRecord(stream, followingRecord, overallOffset, serializedObject, byteCount, recordSize, pointedToReference, out newOffset))
            {
                return true;
            }

            //See if we can fit after a previous record
            var previousRecord = bulkBuffer.FindAt(BlockKind.Free, overallOffset + recordSize);
            // previousRecord is the Free block starting right after the old slot. If neither
            // single block is big enough, AppendRecord tries the two together.
            if (TryExtendingPreviousRecord(stream, previousRecord, overallOffset, serializedObject, byteCount, recordSize, pointedToReference, out newOffset))
            {
                return true;
            }

            //See if we can snap two size-free records together
            return AppendRecord(stream, followingRecord, previousRecord, serializedObject, byteCount, recordSize, pointedToReference, out newOffset);


        }

        /// <summary>
        /// Lets an index record grow into the Padding block that directly follows its slot, keeping
        /// the record at overallOffset.
        /// </summary>
        private bool TryOverwriteFreeSegment(IStorageStream stream, long overallOffset, byte[] serializedObject, int byteCount, int recordSize, StorageEntry pointedToReference, out long newOffset)
        {
            newOffset = 0;

            StorageEntry indexRecordObject = bulkBuffer.FindAt(BlockKind.Padding, overallOffset + recordSize);

            //If this is not an unused index record it cannot fit
            if (indexRecordObject == null)
                return false;

            // Fits when padding size plus slot size covers the new size. Example: slot at 100 of
            // size 50, padding at 150 of size 20, new size 60: 70 >= 60, so the record is written
            // at 100.
            if (indexRecordObject.GetPosition() + recordSize >= byteCount)
            {
                newOffset = overallOffset;

                stream.Seek(newOffset, SeekOrigin.Begin);

                stream.WriteByte((byte)DataFormat);
                WriteLengthPrefixed(stream,serializedObject);

                bulkBuffer.Remove(indexRecordObject);

                //Index record has extra bytes add it back in
                if (indexRecordObject.GetPosition() + recordSize > byteCount)
                {
                    // Leftover padding is moved forward past the new end. In the example above,
                    // the remainder starts at 150 + 60 - 50 = 160 with size 20 - 10 = 10.
                    long fakeNewOffset = indexRecordObject.GetLength() + byteCount - recordSize;
                    long fakeRecordSize = indexRecordObject.GetPosition() - (byteCount - recordSize);
                    StorageEntry fakeRecord = new StorageEntry(indexRecordObject.GetArea(), fakeNewOffset, fakeRecordSize);
                    bulkBuffer.Add(fakeRecord);
                }

                //If this is a replacement record then it has a pointer and we need to save the pointer
                if (pointedToReference != null)
                {
                    bulkBuffer.Remove(pointedToReference);
                    StorageEntry newRecord = new StorageEntry(pointedToReference.GetArea(), newOffset, byteCount);
                    bulkBuffer.Add(newRecord);
                }

                return true;

            }

            // Padding too small to help is handed to MergeFreeSpace before the other strategies
            // run.
            MergeFreeSpace(indexRecordObject);

            return false;
        }

        /// <summary>
        /// Uses the Free block that ends at the old offset. The record moves back by exactly the
        /// number of extra bytes, so its end stays where the old slot ended.
        /// </summary>
        private bool TryExtendingFollowingRecord(IStorageStream stream, StorageEntry followingRecord, long overallOffset, byte[] serializedObject, int byteCount, int recordSize, StorageEntry pointedToReference, out long newOffset)
        {
            newOffset = 0;

            // Fits when free size plus slot size covers the new size; otherwise nothing is written
            // or changed.
            if (followingRecord == null || followingRecord.GetPosition() + recordSize < byteCount)
            {

                return false;
            }

            // Example: free at 80 of size 20, slot at 100 of size 50, new size 60 gives newOffset
            // = 100 - 10 = 90.
            newOffset = overallOffset - (byteCount - recordSize);

            stream.Seek(newOffset, SeekOrigin.Begin);

            stream.WriteByte((byte)DataFormat);
            WriteLengthPrefixed(stream,serializedObject);

            bulkBuffer.Remove(followingRecord);

            if (followingRecord.GetPosition() + recordSize > byteCount)
            {
                // The remainder keeps the free block's start and loses the borrowed bytes. In the
                // example it stays at 80 with size 10.
                long fakerecordSize = followingRecord.GetPosition() - (byteCount - recordSize);
                StorageEntry fakeRecord = new StorageEntry(followingRecord.GetArea(), followingRecord.GetLength(), fakerecordSize);
                bulkBuffer.Add(fakeRecord);
            }

            if (pointedToReference != null)
            {
                bulkBuffer.Remove(pointedToReference);
                var newRecord = new StorageEntry(pointedToReference.GetArea(), newOffset, byteCount);
                bulkBuffer.Add(newRecord);
            }

            return true;
        }

        /// <summary>
        /// Grows the record forward into the Free block right after its slot, so the start offset
        /// does not change.
        /// </summary>
        private bool TryExtendingPreviousRecord(IStorageStream stream, StorageEntry previousRecord, long overallOffset, byte[] serializedObject, int byteCount, int recordSize, StorageEntry pointedToReference, out long newOffset)
        {
            newOffset = 0;

            // Fits when free size plus slot size covers the new size.
            if (previousRecord == null || previousRecord.GetPosition() + recordSize < byteCount)
            {
                return false;
            }

            newOffset = overallOffset;

            stream.Seek(newOffset, SeekOrigin.Begin);

            stream.WriteByte((byte)DataFormat);
            WriteLengthPrefixed(stream,serializedObject);

            bulkBuffer.Remove(previousRecord);
            
            if (previousRecord.GetPosition() + recordSize > byteCount)
            {
                // The remaining free space begins at the new end. Example: slot at 100 of size 50,
                // free at 150 of size 20, new size 60 leaves free at 160 with size 10.
                long newOverallOffset = previousRecord.GetLength() + byteCount - recordSize;
                long newOverallRecordSize = previousRecord.GetPosition() - (byteCount - recordSize);
                var newRecord = new StorageEntry(previousRecord.GetArea(), newOverallOffset, newOverallRecordSize);

                bulkBuffer.Add(newRecord);
            }

            if (pointedToReference != null)
            {
                bulkBuffer.Remove(pointedToReference);
                var newRecord = new StorageEntry(pointedToReference.GetArea(), newOffset, byteCount);
                bulkBuffer.Add(newRecord);
            }

            return true;
        }

        /// <summary>
        /// Combines the free block ending at the slot, the slot itself and the free block after it
        /// into one run. The record is then written from the start of the earlier block.
        /// </summary>
        private bool AppendRecord(IStorageStream stream, StorageEntry followingRecord, StorageEntry previousRecord, byte[] serializedObject, int byteCount, int recordSize, StorageEntry pointedToReference, out long newOffset)
        {
            newOffset = 0;

            // Both blocks must exist, and together with the slot they must cover the new size.
            if (followingRecord == null || previousRecord == null || followingRecord.GetPosition() + previousRecord.GetPosition() + recordSize < byteCount)
            {
                return false;
            }

            // The new start is the earlier free block's offset, taken from GetLength as in the
            // other helpers.
            newOffset = followingRecord.GetLength();

            stream.Seek(newOffset, SeekOrigin.Begin);

            stream.WriteByte((byte)DataFormat);
            WriteLengthPrefixed(stream,serializedObject);

            bulkBuffer.Remove(followingRecord);
            bulkBuffer.Remove(previousRecord);

            if (followingRecord.GetPosition() + previousRecord.GetPosition() + recordSize > byteCount)
            {
                // The leftover begins at the new end and is taken from the later block. Example:
                // free at 80 of size 20, slot at 100 of size 50, free at 150 of size 20, new size
                // 85 leaves 150 + 85 - 50 - 20 = 165 with size 20 - 15 = 5.
                long newOverallOffset = previousRecord.GetLength() + byteCount - recordSize - followingRecord.GetPosition();
                long newOverallRecordSize = previousRecord.GetPosition() - (byteCount - recordSize - followingRecord.GetPosition());
                var newRecord = new StorageEntry(previousRecord.GetArea(), newOverallOffset, newOverallRecordSize);

                bulkBuffer.Add(newRecord);
            }

            if (pointedToReference != null)
            {
                bulkBuffer.Remove(pointedToReference);
                var newRecord = new StorageEntry(pointedToReference.GetArea(), newOffset, byteCount);
                bulkBuffer.Add(newRecord);
            }

            return true;
        }



        /// <summary>
        /// Places a record in new space: the first Free block that FindFitting returns for the
        /// size, or else the end of the stream. Returns the offset where the record begins.
        /// </summary>
        private long WriteNewRecord(IStorageStream stream, byte[] serializedObject, int byteCount, bool isIndexNumber)
        {
            if(isIndexNumber)
            {
                // Index records reserve IndexPadding extra bytes so they can later grow in place
                // through TryOverwriteFreeSegment.
                byteCount += IndexPadding;
            }

            long offset;
            //Try to find a record with the delete size that is bigger than the new record

            StorageEntry deleteRecord = bulkBuffer.FindFitting(BlockKind.Free, byteCount);

            if (deleteRecord == null)
            {
                // When the stream already sits at its end no seek is needed; otherwise the seek to
                // the end returns the offset.
                if (stream.Length == stream.Position)
                {
                    offset = stream.Position;
                }
                else
                {
                    //Write the object at the end of the file
                    offset = stream.Seek(0, SeekOrigin.End); //Position is at the end
                }
            }
            else
            {
                // Seek returns the new position, which becomes the record's offset inside the
                // reused free block.
                offset = stream.Seek(deleteRecord.GetLength(), SeekOrigin.Begin);
                bulkBuffer.Remove(deleteRecord);

                // An oversized free block is split. Example: free at 200 of size 100 with
                // byteCount 56 leaves free at 256 with size 44.
                if (deleteRecord.GetPosition() > byteCount)
                {
                    var fakerecord = new StorageEntry(deleteRecord.GetArea(), deleteRecord.GetLength() + byteCount,
                    deleteRecord.GetPosition() - byteCount);

                    bulkBuffer.Add(fakerecord);
                }
            }

            stream.WriteByte((byte)DataFormat);

            WriteLengthPrefixed(stream,serializedObject);

            // The Pending entry covers the full byteCount, padding included, so the other write
            // paths can find it by this offset.
            if (IsTransactionOpen)
            {
                var newRecord = new StorageEntry(BlockKind.Pending, offset, byteCount);
                bulkBuffer.Add(newRecord);
            }


            // The padding goes after the payload and is recorded as a Padding block at its end.
            // With IndexPadding 16 and byteCount 56 at offset 200, the block is at 240 with size
            // 16.
            if(isIndexNumber && IndexPadding > 0)
            {
                WritePadding(stream, IndexPadding);
                var paddedFakeRecord = new StorageEntry(BlockKind.Padding, offset + byteCount - IndexPadding, IndexPadding);
                bulkBuffer.Add(paddedFakeRecord);
            }

            return offset;
        }

        /// <summary>
        /// Encodes the record, then chooses where to put it. Reuse of the slot at the stream's
        /// current position is tried only when isUpdate is false; when isUpdate is true the record
        /// always goes to new space.
        /// </summary>
        private long WriteRecordData(IStorageStream stream, byte[] serializedObject, bool isUpdate, bool isIndex)
        {
            serializedObject = EncodeData(serializedObject);

            int byteCount = GetEncodedSize(serializedObject);

            if (!isUpdate)
            {
                long offset = stream.Position;
                // The old size is read from the slot at the current stream position, and each
                // branch below seeks to an explicit offset before writing.
                int recordSize = ReadRecordSize(stream, offset);

                //Remove the update index if present because we are going to insert here
                if (lengthMap.ContainsKey(offset))
                {
                    // The cached size for this offset would be stale once the slot is rewritten,
                    // so it is dropped here and read from the stream again next time.
                    lengthMap.Remove(offset);
                }

                // During a transaction, an existing slot is reused only when HasIndexOffset
                // reports the offset; otherwise the new version is written elsewhere.
                if (!IsTransactionOpen || HasIndexOffset(offset))
                {

                    if (byteCount <= recordSize)
                    {
                        WriteInPlace(stream, offset, serializedObject, byteCount, recordSize, isIndex);
                        return offset;
                    }


                    // The out argument overwrites offset; when this returns false, WriteNewRecord
                    // still places the record on its own.
                    if (WriteOverExistingRecord(stream, offset, serializedObject, byteCount, recordSize, isIndex, out offset))
                    {
                        return offset;
                    }

                }
            }

            return WriteNewRecord(stream, serializedObject, byteCount, isIndex);
        }

        
        /// <summary>
        /// Reads one record at the stream position. The format byte stored with the record, not the
        /// current DataFormat, decides the decoding, so records written under an earlier setting
        /// still read back.
        /// </summary>
        private byte[] DecodeData(IStorageStream stream)
        {
            var dataFormat = (EncodingFormat)stream.ReadByte();
            var serializedObject = ReadLengthPrefixed(stream);
            

            // Decompression runs before decryption, which reverses the order EncodeData applies.
            if (dataFormat == EncodingFormat.Compressed || dataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                serializedObject = compression.DecompressBytes(serializedObject);
            }

            // The current encryption settings are copied onto the shared encryptor, so they must
            // match the ones used when the record was written.
            if (dataFormat == EncodingFormat.Encrypted ||
                 dataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                schema.Encryption.Salt = EncryptionSalt;
                schema.Encryption.KeySize = EncryptionKeySize;
                schema.Encryption.BlockSize = EncryptionBlockSize;

                serializedObject = schema.Encryption.DecryptBytes(serializedObject as byte[], EncryptionPassword);
            }

            return serializedObject as byte[];
        }



        #endregion


        #region Misc Functions

        /// <summary>
        /// Returns a slot's encoded size, including its format byte, and caches it by offset in
        /// lengthMap. A cache hit does not move the stream.
        /// </summary>
        private int ReadRecordSize(IStorageStream stream, long position)
        {
            if(lengthMap.ContainsKey(position))
            {
                return lengthMap[position];
            }

            stream.Seek(position, SeekOrigin.Begin);

            // Reading the header advances the stream past the format byte and the length prefix.
            int byteCount = ReadRecordHeaderSize(stream);

            lengthMap.Add(position, byteCount);

            return byteCount;
        }

        private int ReadRecordHeaderSize(IStorageStream stream)
        {
            stream.ReadByte();
            // The format byte's value is ignored here; it only adds 1 to the size, matching
            // GetEncodedSize.
            return 1 + ReadBlockSize(stream);
        }

        private static int GetEncodedSize(byte[] bytes)
        {
            // Same measure as ReadRecordHeaderSize, so a freshly encoded record can be compared
            // with an existing slot.
            return 1 + GetBlockSize(bytes);
        }

        /// <summary>
        /// Saves one row and picks the path from the database state and the key. While
        /// IsDatabaseOpen, the row is inserted with its current key. A key of 0 means a new row
        /// that gets timestamps and a generated id. A positive key means an update, and a negative
        /// key throws.
        /// </summary>
        private void SaveRow(CharKeys row)
        {
            PropertyInfo keyProperty = GetPrimaryKey(row.GetEntityType());
            PropertyInfo activeProperty = GetActiveFlagProperty(row.GetEntityType());
            // The key value must convert to Int64, otherwise Convert throws before any branch
            // runs.
            long key = Convert.ToInt64(keyProperty.GetValue(row.GetEntity(), null));

            // This path registers the type and inserts with the key as given, without timestamps
            // or NextId.
            if (IsDatabaseOpen)
            {
                EnsureTypeRegistered(row.GetEntityType());
                FireTriggers(row.GetEntityType(), row.GetEntity(), TriggerAction.BeforeInsert);

                if (activeProperty != null)
                {
                    activeProperty.SetValue(row.GetEntity(), false, null);
                }

                InsertRow(row, key);
            }
            else if (key == 0)
            {
                // New-row path: triggers run first so they see the entity before the created and
                // modified dates and the id are filled in.
                FireTriggers(row.GetEntityType(), row.GetEntity(), TriggerAction.BeforeInsert);

                PropertyInfo createdProperty = GetCreatedDateProperty(row.GetEntityType());
                if (createdProperty != null)
                {
                    createdProperty.SetValue(row.GetEntity(), DateTime.Now, null);
                }

                PropertyInfo modifiedProperty = GetModifiedDateProperty(row.GetEntityType());
                if (modifiedProperty != null)
                {
                    modifiedProperty.SetValue(row.GetEntity(), DateTime.Now, null);
                }

                // NextId may return a long; for int key properties Convert.ToInt32 throws
                // OverflowException once the id passes int.MaxValue.
                key = NextId(row.GetEntityType());

                if (keyProperty.PropertyType == typeof(int))
                {
                    keyProperty.SetValue(row.GetEntity(), Convert.ToInt32(key), null);
                }
                else
                {
                    keyProperty.SetValue(row.GetEntity(), key, null);
                }

                if (activeProperty != null)
                {
                    activeProperty.SetValue(row.GetEntity(), false, null);
                }

                InsertRow(row, key);
            }
            else if (key > 0)
            {
                // Update path: only the modified date is stamped. The record is rewritten only
                // when IsKeyUnassigned reports true, and the dirty flag is cleared either way.
                FireTriggers(row.GetEntityType(), row.GetEntity(), TriggerAction.BeforeUpdate);

                PropertyInfo modifiedProperty = GetModifiedDateProperty(row.GetEntityType());
                if (modifiedProperty != null)
                {
                    modifiedProperty.SetValue(row.GetEntity(), DateTime.Now, null);
                }

                if (IsKeyUnassigned(row.GetEntity()))
                {
                    if (activeProperty != null)
                    {
                        activeProperty.SetValue(row.GetEntity(), false, null);
                    }

                    UpdateRecord(row, key);
                }

                row.SetDirty(false);
            }
            else
            {
                throw new NinjaDbProException(NotNullAttribute.DecodeString(null, 1606787631, 5, null));
            }

            // Every path that does not throw ends here, storing the final key on the row and
            // marking the type's column map as changed.
            row.SetKey(key);
            schema.ColumnMap.MarkChanged(row.GetEntityType());
        }

        /// <summary>
        /// Stores the row's serialized bytes in schema.Header under a key built from its type and
        /// id.
        /// </summary>
        private void UpdateIndexRow(EntityRecord record)
        {
            string cacheKey = BuildCacheKey(record.GetEntityType(), record.GetKey());
            StoredFile storedFile = new StoredFile(record.GetData());
            schema.Header.Store(cacheKey, storedFile);
        }

        /// <summary>
        /// Writes a new row. Index entries are added first, then the data is written, the table
        /// entry is added, the row's state and header cache are updated, and the row is logged
        /// before the AfterInsert trigger fires.
        /// </summary>
        private void InsertRow(CharKeys row, long key)
        {
            changeLog.InsertIntoIndexes(row.GetEntityType(), row.GetEntity(), key);

            byte[] data = serializer.Serialize(row.GetEntity(), row.GetEntityType());
            // isUpdate is passed as true, so the data always goes to new space via WriteNewRecord,
            // with index padding only for TableIndex rows.
            long offset = WriteRecordData(schema.DataStream, data, true, row.GetEntityType() == typeof(TableIndex));
            int tableId = tableIds[row.GetEntityType()];

            // The table and key are linked to the data offset in storageStream, which NextId later
            // reads through LoadTable.
            AppendRecord(storageStream, tableId, key, offset);

            row.SetData(data);
            row.SetOffset(offset);
            row.SetKey(key);
            UpdateIndexRow(row);

            // Inside a transaction the index entry is recorded for later; outside one, the table's
            // change log is saved at once if dirty.
            if (IsTransactionOpen)
            {
                AddIndexEntry(tableId, key, offset);
            }
            else
            {
                changeLog.SaveIfDirty(tableId);
            }

            FireTriggers(row.GetEntityType(), row.GetEntity(), TriggerAction.AfterInsert);
        }


        #endregion
    }
}

/*
 * Stores entity records in a storage stream and looks up, per entity type, the reflection members
 * that drive saving. Static lookups find foreign-key members, the primary key, the created and
 * modified date properties and two boolean flag properties, and cache them per type under a lock.
 * SaveEntity chooses between import, insert and update, fills in timestamps and new ids through
 * GetNextId and RegisterTypeId, then hands off to InsertRecord or UpdateRecord. SaveRecord encodes
 * the bytes, then rewrites the record where it is or appends it. Free space, index padding and
 * transaction extents are tracked as segments in context.pageReader, and record sizes are cached
 * by position in recordSizes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

using App.Indexing;
using KellermanSoftware.Serialization;


namespace KellermanSoftware
{
    namespace NinjaDatabasePro
    {
        public sealed partial class NinjaDbPro : IDisposable
        {
            /// <summary>
            /// Returns each field that carries a ForeignKeyAttribute, paired with the Relationship
            /// of the first such attribute. The list is built once per type and then served from
            /// foreignKeyFields, so a type with no foreign keys caches an empty list. Inherited
            /// attributes are not considered.
            /// </summary>
            private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type type)
            {
                // The check and the add both happen under the lock, so two threads cannot both
                // build and add the same type, which would make Dictionary.Add throw on the
                // duplicate key.
                lock (foreignKeyFields)
                {
                    if (foreignKeyFields.ContainsKey(type)) return foreignKeyFields[type];
                    List<KeyValuePair<FieldInfo, Relationship>> returnValue = new List<KeyValuePair<FieldInfo, Relationship>>();
                    foreach (FieldInfo field in GetCachedFields(type))
                    {
                        object[] attribute = field.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
                        if (attribute != null && ((ForeignKeyAttribute[])attribute).Length > 0)
                        {
                            returnValue.Add(new KeyValuePair<FieldInfo, Relationship>(field, ((ForeignKeyAttribute[])attribute)[0].Relationship));
                        }
                    }
                    foreignKeyFields.Add(type, returnValue);
                    return returnValue;
                }
            }

            /// <summary>
            /// Does the same as GetForeignKeyFields for properties, caching its results in
            /// foreignKeyProperties.
            /// </summary>
            private static IEnumerable<KeyValuePair<PropertyInfo, Relationship>> GetForeignKeyProperties(Type type)
            {
                lock (foreignKeyProperties)
                {
                    if (foreignKeyProperties.ContainsKey(type)) return foreignKeyProperties[type];
                    List<KeyValuePair<PropertyInfo, Relationship>> returnValue = new List<KeyValuePair<PropertyInfo, Relationship>>();
                    foreach (PropertyInfo prop in GetCachedProperties(type))
                    {
                        object[] attribute = prop.GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[];
                        if (attribute != null && ((ForeignKeyAttribute[])attribute).Length > 0)
                        {
                            returnValue.Add(new KeyValuePair<PropertyInfo, Relationship>(prop, ((ForeignKeyAttribute[])attribute)[0].Relationship));
                        }
                    }
                    foreignKeyProperties.Add(type, returnValue);
                    return returnValue;
                }
            }


            /// <summary>
            /// Finds the key property in this order: the cache, then the first property marked
            /// [PrimaryKey], then a property of type int or long named by convention. A miss is not
            /// cached, so each call for a type without a key searches again before throwing.
            /// </summary>
            internal static PropertyInfo GetPrimaryKeyProperty(Type type)
            {
                lock (keyProperties)
                {
                    if (keyProperties.ContainsKey(type))
                    {
                        return keyProperties[type];
                    }

                    // HasPrimaryKeyAttribute and TrySetIdProperty add to keyProperties themselves
                    // and do no locking, so they rely on being called inside this lock.
                    if (HasPrimaryKeyAttribute(type))
                    {
                        return keyProperties[type];
                    }

                    if (TrySetIdProperty(type))
                    {
                        return keyProperties[type];
                    }
                }

                throw new NinjaDbProException("Must have an int or long property/field with [PrimaryKey] attribute or named {0} or Id", type.Name);
            }

            /// <summary>
            /// Takes the first property, in GetCachedProperties order, that has the attribute. Its
            /// type is not checked, unlike the naming convention below. On a match it stores the
            /// property in keyProperties.
            /// </summary>
            private static bool HasPrimaryKeyAttribute(Type type)
            {
                foreach (PropertyInfo prop in GetCachedProperties(type))
                {
                    if (prop.GetCustomAttributes(typeof(PrimaryKeyAttribute), false).Length > 0)
                    {
                        keyProperties.Add(type, prop as PropertyInfo);
                        return true;
                    }
                }

                return false;
            }

            /// <summary>
            /// Accepts a property named Id, _id, or the type name followed by Id or ID. For a type
            /// named Customer, that means CustomerId or CustomerID. A matching name with any type
            /// other than int or long is skipped and the search continues.
            /// </summary>
            private static bool TrySetIdProperty(Type type)
            {
                foreach (PropertyInfo prop in GetCachedProperties(type))
                {
                    if (prop.Name == "Id" || prop.Name == "_id" || prop.Name == type.Name + "Id" || prop.Name == type.Name + "ID")
                    {
                        if (prop.PropertyType == typeof(int) || prop.PropertyType == typeof(long))
                        {
                            keyProperties.Add(type, prop as PropertyInfo);
                            return true;
                        }
                    }
                }

                return false;
            }

            /// <summary>
            /// Returns a DateCreated property of type DateTime or DateTime? that has no
            /// DisableAutoAttribute, with inherited attributes counted. A null result is cached as
            /// well, so a type without one is scanned only once.
            /// </summary>
            private static PropertyInfo GetCreatedDateProperty(Type type)
            {
                lock (createdDates)
                {
                    if (createdDates.ContainsKey(type)) return createdDates[type];
                    foreach (PropertyInfo prop in GetCachedProperties(type))
                    {
                        if (prop.Name == "DateCreated" && prop.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                            {
                                createdDates.Add(type, prop as PropertyInfo);
                                return prop as PropertyInfo;
                            }
                        }
                    }
                    createdDates.Add(type, null);
                    return null;
                }
            }

            /// <summary>
            /// Works like GetCreatedDateProperty but for DateModified, caching in modifiedDates,
            /// including null results.
            /// </summary>
            private static PropertyInfo GetModifiedDateProperty(Type type)
            {
                lock (modifiedDates)
                {
                    if (modifiedDates.ContainsKey(type)) return modifiedDates[type];
                    foreach (PropertyInfo prop in GetCachedProperties(type))
                    {
                        if (prop.Name == "DateModified" && prop.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (prop.PropertyType == typeof(DateTime) || prop.PropertyType == typeof(DateTime?))
                            {
                                modifiedDates.Add(type, prop as PropertyInfo);
                                return prop as PropertyInfo;
                            }
                        }
                    }
                    modifiedDates.Add(type, null);
                    return null;
                }
            }

            /// <summary>
            /// Finds a bool or bool? property named EnableCascade that has no DisableAutoAttribute,
            /// and caches the result or null per type.
            /// </summary>
            private static PropertyInfo GetFlagProperty(Type type)
            {
                lock (flagProperties)
                {
                    if (flagProperties.ContainsKey(type)) return flagProperties[type];
                    foreach (PropertyInfo prop in GetCachedProperties(type))
                    {
                        if (prop.Name == "EnableCascade" && prop.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                            {
                                flagProperties.Add(type, prop as PropertyInfo);
                                return prop;
                            }
                        }
                    }
                    flagProperties.Add(type, null);
                    return null;
                }
            }

            /// <summary>
            /// Finds a bool or bool? property named CaseInsensitiveStrings that has no
            /// DisableAutoAttribute, and caches the result or null per type. SaveEntity uses this
            /// result as its flag property.
            /// </summary>
            private static PropertyInfo GetCaptionFlagProperty(Type type)
            {
                lock (captionFlagProperties)
                {
                    if (captionFlagProperties.ContainsKey(type)) return captionFlagProperties[type];
                    foreach (PropertyInfo prop in GetCachedProperties(type))
                    {
                        if (prop.Name == "CaseInsensitiveStrings" && prop.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                        {
                            if (prop.PropertyType == typeof(bool) || prop.PropertyType == typeof(bool?))
                            {
                                captionFlagProperties.Add(type, prop as PropertyInfo);
                                return prop;
                            }
                        }
                    }
                    captionFlagProperties.Add(type, null);
                    return null;
                }
            }

            /// <summary>
            /// Hands out ids per type from context.typeIds. After the first call for a type, each
            /// call only increments the stored counter.
            /// </summary>
            private long GetNextId(Type type)
            {
                if (context.typeIds.ContainsKey(type))
                {
                    context.typeIds[type]++;
                    return context.typeIds[type];
                }

                // The type already has a table, so the counter starts at the largest stored key
                // plus one. For keys {3, 7, 5} it starts at 8, and the next call returns 9. An
                // empty table starts at 1.
                if (tableIds.ContainsKey(type))
                {
                    //Get all the keys and store a new max storage
                    IStorageReader reader = GetStorageReader(storageStream);
                    List<long> keys = reader.GetKeys(tableIds[type]);

                    //Find the next available key
                    long key = keys.Count == 0 ? 1 : keys.Max() + 1;
                    context.typeIds.Add(type, key);
                    return key;
                }

                // An unseen type gets a table registered first, so its id sequence starts at 1.
                RegisterTypeId(type);
                context.typeIds.Add(type, 1);
                return 1;
            }

            /// <summary>
            /// Gives a type the next table number after the highest one in use. For tables {1, 2,
            /// 4} the new type gets 5, and with no tables it gets 1. Numbers freed inside that
            /// range are not reused.
            /// </summary>
            private void RegisterTypeId(Type type)
            {
                //Already added?
                if (tableIds.ContainsKey(type)) return;

                //Find max
                int max = 0;
                foreach (int n in tableIds.Values)
                {
                    if (n > max)
                    {
                        max = n;
                    }
                }

                //Next available block
                tableIds.Add(type, max + 1);
                // Writes the database file so the new type-to-table mapping is stored along with
                // the data.
                WriteDatabaseFile(false);
            }

            /// <summary>
            /// Encrypts first and then compresses, as DataFormat directs. DecodeRecordBytes
            /// reverses the steps in the opposite order.
            /// </summary>
            private byte[] EncodeBytes(byte[] data)
            {
                if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
                {
                    // An encrypting format with no password throws before any bytes are changed.
                    if (string.IsNullOrEmpty(EncryptionPassword)) throw new NinjaDbProException("Password cannot be empty");
                    // The shared encryption object is set up again on every call, so changes to
                    // the salt, key size or block size apply to the next record.
                    encryption.Salt = EncryptionSalt;
                    encryption.KeySize = EncryptionKeySize;
                    encryption.BlockSize = EncryptionBlockSize;
                    data = encryption.EncryptBytes(data, EncryptionPassword);
                }

                if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
                {
                    data = compression.CompressBytes(data);
                }

                return data;
            }

            /// <summary>
            /// Rewrites a record at its current offset when the new encoding is no larger than the
            /// old block, then marks the unused tail as free. Layout is the format byte followed by
            /// the object payload.
            /// </summary>
            private void WriteRecord(IStorageStream db, long seek, byte[] dataBytes, int dataLength, int blockSize, bool indexStream)
            {
                //Move to the new spot
                db.Seek(seek, SeekOrigin.Begin);

                //Write the flag
                db.WriteByte((byte)DataFormat);
                WriteObject(db, dataBytes);

                //Need to change storage?
                if (dataLength < blockSize)
                {
                    // With this tail of blockSize - dataLength bytes, a free segment that starts
                    // right at the old block end is extended backwards; otherwise a new free
                    // segment is made. For blockSize 60 and dataLength 45, a free segment at
                    // seek+60 of size 10 becomes seek+45 of size 25. With none there, the result
                    // is a new segment at seek+45 of size 15.
                    CacheSegment openSize = null;

                    //Grab the open size if any
                    if (indexStream)
                    {
                        // For index records, the padding segment that follows the block is tried
                        // first, so the freed tail joins the padding and keeps its owner kind.
                        openSize = context.pageReader.Find(BlockKind.IndexToDataSize, seek + blockSize);
                    }

                    if (openSize == null)
                    {
                        openSize = context.pageReader.Find(BlockKind.DataToTempSize, seek + blockSize);
                    }

                    //No storage items
                    if (!(openSize is CacheSegment))
                    {
                        CacheSegment temp = new CacheSegment(BlockKind.DataToTempSize, seek + dataLength, blockSize - dataLength);
                        context.pageReader.Add(temp as CacheSegment);
                    }
                    else
                    {
                        //Grow the following free block back over the unused space
                        context.pageReader.Remove(openSize);

                        long newOffset = openSize.Offset() - (blockSize - dataLength);
                        long newSize = openSize.Size() + blockSize - dataLength;
                        CacheSegment temp = new CacheSegment(openSize.Owner(), newOffset, newSize);
                        context.pageReader.Add(temp);
                    }

                    //Handle transaction size
                    if (IsTransactionOpen)
                    {
                        // Inside a transaction, the extent logged for this record is shrunk to the
                        // new length, so the transaction covers only the bytes actually written.
                        CacheSegment file = context.pageReader.Find(BlockKind.FileToUnknownSize, seek);

                        if (file != null)
                        {
                            context.pageReader.Remove(file);
                            context.pageReader.Add(new CacheSegment(file.Owner(), file.Offset(), dataLength));
                        }
                    }
                }
            }


            /// <summary>
            /// Tries, in order, four ways to fit a larger record near its old position: the index
            /// padding after the block, a free segment before it, a free segment after it, and both
            /// together. The first that succeeds sets target to the new record offset. If all four
            /// fail, the caller appends instead.
            /// </summary>
            private bool TryWriteInPlace(IStorageStream db, long seek, byte[] dataBytes, int dataLength, int blockSize, bool indexStream, out long target)
            {
                //Find the transaction entry for this seek
                CacheSegment transactionSeek = null;
                if (IsTransactionOpen)
                {
                    // The transaction extent for this record is looked up once and passed to every
                    // strategy, so whichever one wins can move and resize it.
                    transactionSeek = context.pageReader.Find(BlockKind.FileToUnknownSize, seek);
                }

                //Try to write into the index padding at the end of the block
                if (indexStream && TryWriteIntoBlock(db, seek, dataBytes, dataLength, blockSize, transactionSeek, out target))
                {
                    return true;
                }

                //Is there a free block before the seek?
                CacheSegment before = context.pageReader.FindBefore(BlockKind.DataToTempSize, seek);

                if (TryWriteIntoAdjacentBlock(db, before, seek, dataBytes, dataLength, blockSize, transactionSeek, out target))
                {
                    return true;
                }

                //Is there a free block right after the block?
                CacheSegment after = context.pageReader.Find(BlockKind.DataToTempSize, seek + blockSize);

                if (TryWriteAtBlockStart(db, after, seek, dataBytes, dataLength, blockSize, transactionSeek, out target))
                {
                    return true;
                }

                return TryWriteAcrossBlocks(db, before, after, dataBytes, dataLength, blockSize, transactionSeek, out target);
            }


            /// <summary>
            /// Grows the record in place into the padding segment that starts at its block end.
            /// With blockSize 40, dataLength 50 and padding of 16 at seek+40, the record fits
            /// because 56 &gt;= 50. It is written at seek, and the padding moves to offset+10 with
            /// size 6.
            /// </summary>
            private bool TryWriteIntoBlock(IStorageStream db, long seek, byte[] dataBytes, int dataLength, int blockSize, CacheSegment transactionSeek, out long target)
            {
                target = 0;

                //Find exact match seek?
                CacheSegment fileMatch = context.pageReader.Find(BlockKind.IndexToDataSize, seek + blockSize);

                if (!(fileMatch is CacheSegment))
                {
                    return false;
                }

                // Fits when the old block plus the padding can hold the new encoding. When they
                // match exactly, the padding segment is removed and not replaced.
                if (fileMatch.Size() + blockSize >= dataLength)
                {
                    target = seek;
                    db.Seek(target, SeekOrigin.Begin);
                    db.WriteByte((byte)DataFormat);

                    WriteObject(db, dataBytes);

                    //Remove original temp storage
                    context.pageReader.Remove(fileMatch);

                    //Add new temp storage if needed
                    if (fileMatch.Size() + blockSize > dataLength)
                    {
                        long newOffset = fileMatch.Offset() + dataLength - blockSize;
                        long newSize = fileMatch.Size() - (dataLength - blockSize);
                        CacheSegment temp = new CacheSegment(fileMatch.Owner(), newOffset, newSize);
                        context.pageReader.Add(temp);
                    }

                    //Handle transaction size
                    if (transactionSeek != null)
                    {
                        context.pageReader.Remove(transactionSeek);
                        CacheSegment temp = new CacheSegment(transactionSeek.Owner(), target, dataLength);
                        context.pageReader.Add(temp);
                    }

                    return true;
                }

                // If the padding is too small to take the record, the segment is passed to
                // ReleaseSegment before the caller tries the other strategies.
                ReleaseSegment(fileMatch);
                return false;
            }

            /// <summary>
            /// Grows the record backwards into a free segment that precedes it. The arithmetic
            /// treats that segment as ending at seek, so the record still ends where the old block
            /// did.
            /// </summary>
            private bool TryWriteIntoAdjacentBlock(IStorageStream db, CacheSegment before, long seek, byte[] dataBytes, int dataLength, int blockSize, CacheSegment transactionSeek, out long target)
            {
                target = 0;

                if (before == null || before.Size() + blockSize < dataLength)
                {
                    return false;
                }

                //Move target
                target = seek - (dataLength - blockSize);
                db.Seek(target, SeekOrigin.Begin);
                db.WriteByte((byte)DataFormat);
                WriteObject(db, dataBytes);

                //Remove original temp storage
                context.pageReader.Remove(before);

                //Change this temp storage
                if (before.Size() + blockSize > dataLength)
                {
                    long newSize = before.Size() - (dataLength - blockSize);
                    CacheSegment newTempStorage = new CacheSegment(before.Owner(), before.Offset(), newSize);
                    context.pageReader.Add(newTempStorage);
                }

                //Handle transaction size
                if (transactionSeek != null)
                {
                    context.pageReader.Remove(transactionSeek);
                    CacheSegment newTx = new CacheSegment(transactionSeek.Owner(), target, dataLength);
                    context.pageReader.Add(newTx);
                }

                return true;
            }

            /// <summary>
            /// Grows the record forwards into the free segment that starts at the old block end.
            /// The record stays at seek, and the free segment's start moves forward by the growth.
            /// </summary>
            private bool TryWriteAtBlockStart(IStorageStream db, CacheSegment after, long seek, byte[] dataBytes, int dataLength, int blockSize, CacheSegment transactionSeek, out long target)
            {
                target = 0;

                if (after == null || after.Size() + blockSize < dataLength)
                {
                    return false;
                }

                target = seek;
                db.Seek(target, SeekOrigin.Begin);
                db.WriteByte((byte)DataFormat);
                WriteObject(db, dataBytes);

                //Remove original temp storage
                context.pageReader.Remove(after);

                //Shrink the following temp storage
                if (after.Size() + blockSize > dataLength)
                {
                    // For blockSize 40, dataLength 55 and a free segment at seek+40 of size 30,
                    // the segment becomes seek+55 with size 15.
                    long newOffset = after.Offset() + dataLength - blockSize;
                    long newSize = after.Size() - (dataLength - blockSize);
                    CacheSegment newTempStorage = new CacheSegment(after.Owner(), newOffset, newSize);
                    context.pageReader.Add(newTempStorage);
                }

                //Handle transaction size
                if (transactionSeek != null)
                {
                    context.pageReader.Remove(transactionSeek);
                    CacheSegment newTx = new CacheSegment(transactionSeek.Owner(), target, dataLength);
                    context.pageReader.Add(newTx);
                }

                return true;
            }

            /// <summary>
            /// Used only when neither neighbour was enough alone. The record starts at the
            /// preceding free segment and runs through the old block into the following one. Both
            /// segments are removed, and only the remainder of the following one is put back.
            /// </summary>
            private bool TryWriteAcrossBlocks(IStorageStream db, CacheSegment before, CacheSegment after, byte[] dataBytes, int dataLength, int blockSize, CacheSegment transactionSeek, out long target)
            {
                target = 0;

                if (before == null || after == null || before.Size() + after.Size() + blockSize < dataLength)
                {
                    return false;
                }

                //Target change
                target = before.Offset();
                db.Seek(target, SeekOrigin.Begin);
                db.WriteByte((byte)DataFormat);
                WriteObject(db, dataBytes);

                //Remove original temp storage
                context.pageReader.Remove(before);
                context.pageReader.Remove(after);

                //Change after storage
                if (before.Size() + after.Size() + blockSize > dataLength)
                {
                    // For a free segment at 970 of size 30, seek 1000, blockSize 40, dataLength 80
                    // and a free segment at 1040 of size 20, the record occupies 970 to 1049. The
                    // following segment becomes 1040+80-40-30 = 1050, with size 20-10 = 10.
                    long newOffset = after.Offset() + dataLength - blockSize - before.Size();
                    long newSize = after.Size() - (dataLength - blockSize - before.Size());
                    CacheSegment newTempStorage = new CacheSegment(after.Owner(), newOffset, newSize);
                    context.pageReader.Add(newTempStorage);
                }


                //Handle transaction size
                if (transactionSeek != null)
                {
                    context.pageReader.Remove(transactionSeek);
                    CacheSegment newTx = new CacheSegment(transactionSeek.Owner(), target, dataLength);
                    context.pageReader.Add(newTx);
                }

                return true;
            }


            /// <summary>
            /// Append a record, reusing a free block that fits. Index records get padding at the end for faster writes later
            /// </summary>
            private long AppendRecord(IStorageStream db, byte[] dataBytes, int dataLength, bool indexStream)
            {
                // Index records reserve IndexPadding extra bytes. From here on, dataLength
                // includes the padding, both for finding a free segment and for the transaction
                // extent.
                if (indexStream) dataLength += IndexPadding;
                long seek;
                // A free segment is reused when FindBySize returns one for this length. A larger
                // segment is split, and its tail goes back to the free list at offset+dataLength.
                CacheSegment matchTransactionQueue = context.pageReader.FindBySize(BlockKind.DataToTempSize, dataLength);

                if (!(matchTransactionQueue is CacheSegment))
                {
                    //Does not exist - standard seek to end 
                    if (db.Length == db.Position)
                    {
                        seek = db.Position;
                    }
                    else
                    {
                        seek = db.Seek(0, SeekOrigin.End);
                    }

                }
                else
                {
                    seek = db.Seek(matchTransactionQueue.Offset(), SeekOrigin.Begin);
                    context.pageReader.Remove(matchTransactionQueue);

                    //Untracked data
                    if (matchTransactionQueue.Size() > dataLength)
                    {
                        CacheSegment temp = new CacheSegment(matchTransactionQueue.Owner(), matchTransactionQueue.Offset() + dataLength, matchTransactionQueue.Size() - dataLength);
                        context.pageReader.Add(temp);
                    }
                }

                // Each record begins with its format byte, so DecodeRecordBytes reads it back with
                // the format the record was written in, whatever DataFormat is later.
                db.WriteByte((byte)DataFormat);
                WriteObject(db, dataBytes);

                //Add to the transaction
                if (IsTransactionOpen)
                {
                    // The new extent is logged as part of the open transaction, with the padded
                    // length.
                    CacheSegment currentTransaction = new CacheSegment(BlockKind.FileToUnknownSize, seek, dataLength);
                    context.pageReader.Add(currentTransaction);
                }

                //Track index padding
                if (indexStream && IndexPadding > 0)
                {
                    // The padding is written after the payload, then recorded as an
                    // IndexToDataSize segment. With 100 bytes of encoded data and padding 20, that
                    // segment sits at seek+100 with size 20, where TryWriteIntoBlock and
                    // WriteRecord can find it later.
                    Write(db, IndexPadding);

                    //Track the unused padding
                    CacheSegment paddingTrack = new CacheSegment(BlockKind.IndexToDataSize, seek + dataLength - IndexPadding, IndexPadding);
                    context.pageReader.Add(paddingTrack);
                }

                return seek;
            }


            /// <summary>
            /// Encodes the bytes, then rewrites the record at the stream's current position if
            /// possible, otherwise appends it. The caller must leave the stream positioned at the
            /// start of the existing record. Index-stream saves always append. The
            /// logRelationshipData flag, not indexStream, is what goes to the write helpers as
            /// their index flag.
            /// </summary>
            private long SaveRecord(IStorageStream db, byte[] dataBytes, bool indexStream, bool logRelationshipData)
            {
                dataBytes = EncodeBytes(dataBytes);
                // The size counts the format byte plus the encoded object, the same measure
                // GetRecordSize uses, so the two can be compared.
                int dataLength = GetEncodedSize(dataBytes);

                if (!indexStream)
                {
                    long index = db.Position;
                    // GetRecordSize may seek to index and read the header, so the position is
                    // captured first.
                    int blockSize = GetRecordSize(db, index);

                    //Remove from the memory cache
                    if (recordSizes.ContainsKey(index)) recordSizes.Remove(index);

                    //No transaction - change in place
                    if (!IsTransactionOpen || HasNotBeenInTransaction(index))
                    {
                        if (dataLength <= blockSize)
                        {
                            WriteRecord(db, index, dataBytes, dataLength, blockSize, logRelationshipData);
                            return index;
                        }

                        if (TryWriteInPlace(db, index, dataBytes, dataLength, blockSize, logRelationshipData, out index))
                        {
                            return index;
                        }
                    }
                }

                //No in place or storage found, append to the end
                return AppendRecord(db, dataBytes, dataLength, logRelationshipData);
            }

            /// <summary>
            /// Reads the format byte and the payload, then decompresses before decrypting, the
            /// reverse of EncodeBytes. Records written with the plain format are returned as read.
            /// </summary>
            private byte[] DecodeRecordBytes(IStorageStream db)
            {
                //Get bit flag
                EncodingFormat type = (EncodingFormat)db.ReadByte();
                object item = ReadObject(db);

                //Decompress - no type differences
                if (type == EncodingFormat.Compressed || type == EncodingFormat.EncryptedAndCompressed)
                {
                    item = compression.DecompressBytes((byte[])item);
                }

                //Decrypt
                if (type == EncodingFormat.Encrypted || type == EncodingFormat.EncryptedAndCompressed)
                {
                    encryption.Salt = EncryptionSalt;
                    encryption.KeySize = EncryptionKeySize;
                    encryption.BlockSize = EncryptionBlockSize;
                    item = encryption.DecryptBytes((byte[])item, EncryptionPassword);
                }

                return (byte[])item;
            }

            /// <summary>
            /// Returns the stored size of the record at position, reading the header once and
            /// caching the result by offset. When the value is read, the stream is left just past
            /// the format byte and the size field.
            /// </summary>
            private int GetRecordSize(IStorageStream db, long position)
            {
                if (recordSizes.ContainsKey(position))
                {
                    return recordSizes[position];
                }

                db.Seek(position, SeekOrigin.Begin);
                int value = ReadRecordSize(db);

                recordSizes.Add(position, value);

                return value;
            }

            private int ReadRecordSize(IStorageStream db)
            {
                db.ReadByte(); //Read in the format DataFormat
                // Adds 1 for the format byte that precedes the object.
                return 1 + ReadObjectSize(db);
            }

            /// <summary>
            /// Predicts the stored size of the encoded bytes: one format byte plus the object's
            /// written size. This matches ReadRecordSize for the same record.
            /// </summary>
            private static int GetEncodedSize(byte[] dataBytes)
            {
                //Get Length 
                return 1 + GetObjectSizeForWrite(dataBytes);
            }

            /// <summary>
            /// Writes a base type. Set identity, date created and modified automatically if they exist
            /// </summary>
            private void SaveEntity(TableDefinition args)
            {
                //Find matching property
                PropertyInfo idField = GetPrimaryKeyProperty(args.GetEntityType());
                // The CaseInsensitiveStrings flag property, if present, is the one set to false on
                // every write path below.
                PropertyInfo enableCascade = GetCaptionFlagProperty(args.GetEntityType());

                //Read or create a new pk
                long pk = Convert.ToInt64(((PropertyInfo)idField).GetValue(args.GetItem(), null));

                // Importing keeps the incoming key as it is, sets no timestamps and assigns no new
                // id. RegisterTypeId makes sure the type has a table first.
                if (IsImporting())
                {
                    //Make sure the type has a table
                    RegisterTypeId(args.GetEntityType());
                    MapNested(args.GetEntityType(), args.GetItem(), TriggerAction.BeforeInsert);

                    //Set a flag
                    if (enableCascade != null)
                    {
                        enableCascade.SetValue(args.GetItem(), false, null);
                    }

                    //insert
                    InsertRecord(args, pk);
                }
                else if (pk == 0)
                {
                    //MAP - Call all the delegate functions
                    MapNested(args.GetEntityType(), args.GetItem(), TriggerAction.BeforeInsert);

                    //If contains a create date set it
                    PropertyInfo createField = GetCreatedDateProperty(args.GetEntityType());
                    // A new record gets the same current time as both created date and modified
                    // date.
                    if (createField != null)
                    {
                        createField.SetValue(args.GetItem(), DateTime.Now, null);
                    }

                    //If contains a modify date set it
                    PropertyInfo modifyField = GetModifiedDateProperty(args.GetEntityType());
                    if (modifyField != null)
                    {
                        modifyField.SetValue(args.GetItem(), DateTime.Now, null);
                    }

                    //Get a new id
                    pk = GetNextId(args.GetEntityType());

                    // For an int key, Convert.ToInt32 throws OverflowException if the counter has
                    // gone past the int range.
                    if (((PropertyInfo)idField).PropertyType == typeof(int))
                    {
                        ((PropertyInfo)idField).SetValue(args.GetItem(), Convert.ToInt32(pk), null);
                    }
                    else //Long is the only other option
                    {
                        ((PropertyInfo)idField).SetValue(args.GetItem(), pk, null);
                    }

                    //Set a flag
                    if (enableCascade != null)
                    {
                        enableCascade.SetValue(args.GetItem(), false, null);
                    }

                    InsertRecord(args, pk);
                }
                else if (pk > 0)
                {
                    MapNested(args.GetEntityType(), args.GetItem(), TriggerAction.BeforeUpdate);

                    //If contains a modify date set it
                    PropertyInfo modifyField = GetModifiedDateProperty(args.GetEntityType());
                    // Updates refresh only the modified date. The created date is left as it was.
                    if (modifyField != null)
                    {
                        modifyField.SetValue(args.GetItem(), DateTime.Now, null);
                    }

                    // The record is rewritten only when ShouldSkipRecord returns true. The
                    // modified date was already set on the object either way, and the dirty flag
                    // is cleared either way.
                    bool isDirty = ShouldSkipRecord(args.GetItem());

                    if (isDirty)
                    {
                        //Set a flag
                        if (enableCascade != null)
                        {
                            enableCascade.SetValue(args.GetItem(), false, null);
                        }

                        UpdateRecord(args, pk);
                    }

                    args.SetDirty(false);
                }
                else
                {
                    throw new NinjaDbProException("Failed to reset the ID property of the object after insert", new object[0]);
                }

                //Store the key and mark the type as changed
                args.SetKey(pk);
                context.indexWriter.MarkChanged(args.GetEntityType());
            }

        }

    }
}

    /*
     * Writes serialized entity records into a data stream and keeps the free-space map and lookup
     * caches in step with them. SaveEntity chooses insert or update from the entity's primary key
     * value, fills the timestamp, identity and dirty-flag properties it finds by reflection, and
     * then calls InsertEntity or UpdateEntity. Both serialize the entity and call WriteRecord.
     * WriteRecord encodes the bytes, then rewrites the record where it stands, grows it into
     * neighbouring padding or free blocks, or appends it into a reused free block or at the end of
     * the stream. Every write updates session.FreeBlocks, and while a transaction is open a
     * Transaction segment tracks each new record's position and size. Per-type property lookups
     * are cached in shared dictionaries guarded by locks.
     */
    using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;

using Caching.Internal;
using KellermanSoftware.NinjaDatabasePro.Constraint;
using KellermanSoftware.Serialization;
using KellermanSoftware.NinjaDatabasePro.Attributes;
using KellermanSoftware.NinjaDatabasePro.Exceptions;
using KellermanSoftware.NinjaDatabasePro.Enumerations;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Resolves the key property for a type and caches it in primaryKeyCache. A property marked
        /// with PrimaryKeyAttribute wins over one found by naming convention. A failed lookup is
        /// not cached, so every later call for that type scans the properties again and throws
        /// again.
        /// </summary>
        internal static PropertyInfo GetPrimaryKeyProperty(Type t)
        {
            // The whole check-then-add runs under one lock so that two threads resolving the same
            // type cannot both add it, which would make Dictionary.Add throw.
            lock (primaryKeyCache)
            {
                //Are we caching the primary keys?
                if (primaryKeyCache.ContainsKey(t))
                    return primaryKeyCache[t];

                // The attribute search runs first, so a type with both an attributed property and
                // an ID property uses the attributed one.
                if (TryCachePrimaryKey(t))
                    return primaryKeyCache[t];

                if (TryCacheIntegerKey(t))
                    return primaryKeyCache[t];
            }

            // Thrown outside the lock, after both searches found nothing.
            throw new NinjaDbProException("Type '{0}' does not have a property with ID, ROWID, ID[typename] or ROWID[typename] or you did not specify a PrimaryKey attribute.", t.Name);
        }

        /// <summary>
        /// Takes the first property, in GetCachedProperties order, that carries
        /// PrimaryKeyAttribute. The property type is not checked. The caller must hold the
        /// primaryKeyCache lock.
        /// </summary>
        private static bool TryCachePrimaryKey(Type t)
        {
            foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
            {
                if (propertyInfo.GetCustomAttributes(typeof(PrimaryKeyAttribute), false).Length > 0)
                {
                    primaryKeyCache.Add(t, propertyInfo);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// The convention search only accepts int or long properties named ID, ROWID, the type name
        /// plus ID, or the type name plus ROWID. For a type named Order, a long OrderID matches,
        /// while a string ID is skipped. The match is case-sensitive and the first hit wins.
        /// </summary>
        private static bool TryCacheIntegerKey(Type t)
        {
            foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
            {
                if ((propertyInfo.Name == "ID" || propertyInfo.Name == "ROWID" ||
                     propertyInfo.Name == t.Name + "ID" || propertyInfo.Name == t.Name + "ROWID") &&
                    (propertyInfo.PropertyType == typeof(int) || propertyInfo.PropertyType == typeof(long)))
                {
                    primaryKeyCache.Add(t, propertyInfo);
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Finds the DateTime or nullable DateTime property named Created that is not marked
        /// DisableAutoAttribute. A null result is cached as well, so a type without one is scanned
        /// only once.
        /// </summary>
        private static PropertyInfo GetCreatedDateProperty(Type t)
        {
            lock (createdDateCache)
            {
                if (createdDateCache.ContainsKey(t))
                {
                    return createdDateCache[t];
                }

                foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
                {
                    // The inherit argument is true here, so DisableAutoAttribute declared on an
                    // overridden base property also switches the property off.
                    if (propertyInfo.Name == "Created" && propertyInfo.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (propertyInfo.PropertyType == typeof(DateTime) || (propertyInfo as PropertyInfo).PropertyType == typeof(DateTime?))
                        {
                            createdDateCache.Add(t, propertyInfo);
                            return propertyInfo as PropertyInfo;
                        }
                    }
                }

                // Stores null so that later calls return at the ContainsKey check instead of
                // rescanning.
                createdDateCache.Add(t, null);
            }
            return null;
        }

        /// <summary>
        /// Same pattern as GetCreatedDateProperty, for a DateTime or nullable DateTime property
        /// named Updated. SaveEntity sets it on both inserts and updates.
        /// </summary>
        private static PropertyInfo GetModifiedDateProperty(Type t)
        {
            lock (modifiedDateCache)
            {
                if (modifiedDateCache.ContainsKey(t))
                {
                    return modifiedDateCache[t];
                }

                foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
                {
                    if (propertyInfo.Name == "Updated" && propertyInfo.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (propertyInfo.PropertyType == typeof(DateTime) || propertyInfo.PropertyType == typeof(DateTime?))
                        {
                            modifiedDateCache.Add(t, propertyInfo as PropertyInfo);
                            return propertyInfo;
                        }
                    }
                }

                modifiedDateCache.Add(t, null);
            }
            return null;
        }

        /// <summary>
        /// Same cached lookup for a bool or nullable bool property named IsCreated that is not
        /// marked DisableAutoAttribute. A null result is cached too.
        /// </summary>
        private static PropertyInfo GetActiveFlagProperty(Type t)
        {
            lock (activeFlagCache)
            {
                if (activeFlagCache.ContainsKey(t))
                {
                    return activeFlagCache[t];
                }

                foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
                {
                    if (propertyInfo.Name == "IsCreated" && propertyInfo.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (propertyInfo.PropertyType == typeof(Boolean) || propertyInfo.PropertyType == typeof(Boolean?))
                        {
                            activeFlagCache.Add(t, propertyInfo);
                            return propertyInfo as PropertyInfo;
                        }
                    }
                }

                activeFlagCache.Add(t, null);
            }
            return null;
        }

        /// <summary>
        /// Same cached lookup for a bool or nullable bool property named IsUpdated. SaveEntity sets
        /// it to false before each write.
        /// </summary>
        private static PropertyInfo GetDirtyFlagProperty(Type t)
        {
            lock (dirtyFlagCache)
            {
                if (dirtyFlagCache.ContainsKey(t))
                {
                    return dirtyFlagCache[t];
                }

                foreach (PropertyInfo propertyInfo in GetCachedProperties(t))
                {
                    if (propertyInfo.Name == "IsUpdated" && propertyInfo.GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0)
                    {
                        if (propertyInfo.PropertyType == typeof(Boolean) || propertyInfo.PropertyType == typeof(Boolean?))
                        {
                            dirtyFlagCache.Add(t, propertyInfo);
                            return propertyInfo as PropertyInfo;

                        }
                    }
                }

                dirtyFlagCache.Add(t, null);
            }
            return null;
        }

        /// <summary>
        /// Returns the next identity for a type. After the first call the value lives in
        /// identityByType and is simply incremented, with no further reads from disk. For example,
        /// stored keys 3 and 7 seed 8, and the following call returns 9. This method takes no lock.
        /// </summary>
        private long NextIdentity(Type t)
        {
            //Are we caching the identity values? If so increment and return
            if (identityByType.ContainsKey(t))
            {
                // The stored value is the last identity handed out, so it is incremented before it
                // is returned.
                identityByType[t] = identityByType[t] + 1;
                return identityByType[t];
            }

            //Have we saved data for that type?
            if (tableIds.ContainsKey(t))
            {
                // A known table with no cached counter is seeded from the highest key in the
                // record index. Convert.ToInt64 is applied to Max because GetKeys returns a list
                // of another element type.
                var lArrayList = (GetTable(session.IndexStream) as RecordIndex).GetKeys(tableIds[t]);
                // An empty key list yields 1, the same first value a new table gets below.
                var lMax = lArrayList.Count == 0 ? 1 : Convert.ToInt64(lArrayList.Max()) + 1;

                identityByType.Add(t, lMax);
                return lMax;
            }

            // A type with no table id is registered before its first identity is handed out, and
            // that registration rewrites the database file.
            RegisterTableId(t);
            identityByType.Add(t, 1);
            return 1;
        }

        /// <summary>
        /// Gives a new type the table id one above the highest id in use, so the first table gets 1
        /// and ids 1, 2 and 4 lead to 5. Already-registered types return at once and cause no file
        /// rewrite.
        /// </summary>
        private void RegisterTableId(Type t)
        {
            //Does type exist?
            if (tableIds.ContainsKey(t))
                return;
            
            var iMax = 0;
            
            //Find Max Value For This Type
            foreach (var i in tableIds.Values)
            {
                if (i > iMax)
                {
                    iMax = i;
                }
            }

            // The new mapping is added first, because RewriteDatabaseFile then persists the
            // updated tableIds.
            tableIds.Add(t, iMax + 1);

            //We have modified so let's save
            RewriteDatabaseFile(false);
        }
        
        /// <summary>
        /// Encrypts first and compresses second, so ReadRecordBytes must decompress before it
        /// decrypts. The Unencoded path returns the buffer unchanged.
        /// </summary>
        private byte[] EncodeBytes(byte[] buffer)
        {
            //Check if we are encrypting
            if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                // An encrypted format without a password fails before any bytes reach the stream.
                if (string.IsNullOrEmpty(EncryptionPassword))
                    throw new NinjaDbProException("Please specify an EncryptionPassword when attempting to save encrypted data");

                // session.Encryption is shared state, so salt and key size are set again before
                // every call rather than relying on earlier setup.
                session.Encryption.Salt = EncryptionSalt;
                session.Encryption.KeySize = EncryptionKeySize;
                buffer = session.Encryption.EncryptBytes(buffer, EncryptionPassword);
            }

            //Check if we are compressing
            if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                buffer = compression.CompressBytes(buffer);
            }
            return buffer;
        }

        /// <summary>
        /// Rewrites a record that did not grow, at its original position. When the record shrank,
        /// the bytes it no longer uses are returned to the free map. When the new size equals the
        /// old allocation, only the write happens.
        /// </summary>
        private void WriteInPlace(IStorageStream fileStream, long positionOnDisk, byte[] buffer,
            int newBytesToAdd, int oldByteAllocation, bool typeIsTableIndex)
        {
            // Each record starts with one byte holding the encoding format, followed by the
            // length-prefixed array. This is the layout GetEncodedLength and ReadRecordLength
            // measure.
            fileStream.Seek(positionOnDisk, SeekOrigin.Begin);
            fileStream.WriteByte((byte)DataFormat);
            WriteByteArray(fileStream, buffer);

            // Example: a record at 100 shrinks from 40 to 30 bytes, leaving bytes 130 to 139
            // unused.
            if (newBytesToAdd < oldByteAllocation)
            {
                Segment cachedItem = null;
                
                // Padding blocks only follow table-index records, so only those look for a Padding
                // block right after the old end.
                if (typeIsTableIndex)
                {
                    cachedItem = session.FreeBlocks.FindAt(BlockKind.Padding, positionOnDisk + oldByteAllocation) as Segment;
                }
                
                // When no padding follows, a Free block that starts exactly at the old end is
                // looked for instead.
                if (!(cachedItem is Segment))
                {
                    cachedItem = session.FreeBlocks.FindAt(BlockKind.Free, positionOnDisk + oldByteAllocation) as Segment;
                }
                
                //If none exists we add the space left behind
                if (!(cachedItem is Segment))
                {
                    // With no neighbour, the leftover becomes its own Free block. In the example
                    // that block starts at 130 with length 10.
                    var unusedMem = new Segment(BlockKind.Free, positionOnDisk + newBytesToAdd,
                                                oldByteAllocation - newBytesToAdd);

                    session.FreeBlocks.Add(unusedMem);
                }
                else
                {
                    // The neighbour is removed and re-added rather than changed, because its start
                    // moves.
                    session.FreeBlocks.Remove(cachedItem);

                    // The neighbour is extended backwards over the leftover and keeps its kind.
                    // For example, Free at 140 with length 20 becomes Free at 130 with length 30.
                    var posOnDisk = cachedItem.Start() - (oldByteAllocation - newBytesToAdd);
                    var bytesAllotted = cachedItem.Length() + oldByteAllocation - newBytesToAdd;

                    var unusedMem = new Segment(cachedItem.Key(), posOnDisk, bytesAllotted);
                    session.FreeBlocks.Add(unusedMem);
                }

                if (IsTransactionOpen)
                {
                    // Inside a transaction, the Transaction segment at this position is shrunk to
                    // the new size so that it only covers the bytes this record now uses.
                    var currentNonChangedVersion = session.FreeBlocks.FindAt(BlockKind.Transaction, positionOnDisk) as Segment;

                    if (currentNonChangedVersion is Segment)
                    {
                        session.FreeBlocks.Remove(currentNonChangedVersion);

                        var unusedMem = new Segment(
                            currentNonChangedVersion.Key(),
                            currentNonChangedVersion.Start(),
                            newBytesToAdd);

                        session.FreeBlocks.Add(unusedMem);
                    }
                }
            }
        }

        /// <summary>
        /// Tries the placements for a grown record in a fixed order: padding after a table-index
        /// record, the Free block ending at the record start, the Free block starting at the record
        /// end, and finally both Free blocks together. It returns false when none is large enough,
        /// and WriteRecord then appends.
        /// </summary>
        private bool TryWriteInPlace(IStorageStream fileStream, long positionOnDisk, byte[] buffer,
            int newBytesToAdd, int oldByteAllocation, bool typeIsTableIndex, out long newPositionOnDisk)
        {
            Segment currentNonChangedVersion = null;

            // The record's Transaction segment is looked up once and passed on, so whichever
            // helper writes also moves that segment to the new position and size.
            if (IsTransactionOpen)
            {
                currentNonChangedVersion = session.FreeBlocks.FindAt(BlockKind.Transaction, positionOnDisk) as Segment;
            }

            //Grow into the padding that follows a table index
            if (typeIsTableIndex && TryWriteAtRecordEnd(fileStream, positionOnDisk, buffer, newBytesToAdd, oldByteAllocation,
                                                         currentNonChangedVersion, out newPositionOnDisk))
            {
                return true;
            }

            //Get the free spot that ends where the record starts
            var oldWeakRef = session.FreeBlocks.FindEndingAt(BlockKind.Free, positionOnDisk) as Segment;

            //Try and use the unused spot before the record if you are increasing length slightly.
            if (TryWriteIntoFreeBlock(fileStream, oldWeakRef, positionOnDisk, buffer,
                                      newBytesToAdd,
                                      oldByteAllocation, currentNonChangedVersion,
                                      out newPositionOnDisk))
            {
                return true;
            }

            //Find the free spot that follows the record
            var deletedItem = session.FreeBlocks.FindAt(BlockKind.Free, positionOnDisk + oldByteAllocation) as Segment;

            if (TryWriteAtStart(fileStream, deletedItem, positionOnDisk, buffer,
                                newBytesToAdd,
                                oldByteAllocation, currentNonChangedVersion,
                                out newPositionOnDisk))
            {
                return true;
            }

            return TryWriteBetweenBlocks(fileStream, oldWeakRef,
                                         deletedItem,
                                         buffer,
                                         newBytesToAdd, oldByteAllocation,
                                         currentNonChangedVersion,
                                         out newPositionOnDisk);
        }

        /// <summary>
        /// Grows a table-index record into the Padding block that follows it. The record keeps its
        /// position, and the padding shrinks from its front by the amount of growth.
        /// </summary>
        private bool TryWriteAtRecordEnd(IStorageStream fileStream, long positionOnDisk, byte[] buffer, int newBytesToAdd,
                                         int oldByteAllocation,
                                         Segment cachedItemOriginal, out long newPositionOnDisk)
        {
            newPositionOnDisk = 0;

            var padding = session.FreeBlocks.FindAt(BlockKind.Padding, positionOnDisk + oldByteAllocation) as Segment;

            if (padding == null)
            {
                return false;
            }

            // The record fits when padding plus the old allocation covers the new size. For
            // example, old 40 plus padding 16 allows up to 56 bytes.
            if (padding.Length() + oldByteAllocation >= newBytesToAdd)
            {
                newPositionOnDisk = positionOnDisk;

                fileStream.Seek(newPositionOnDisk, SeekOrigin.Begin);
                fileStream.WriteByte((byte)DataFormat);
                WriteByteArray(fileStream, buffer);

                session.FreeBlocks.Remove(padding);

                // With an exact fit the padding block is dropped entirely. Otherwise, in the
                // example, a 50-byte record leaves padding starting 10 bytes later with length 6.
                if (padding.Length() + oldByteAllocation > newBytesToAdd)
                {
                    var start = padding.Start() + newBytesToAdd - oldByteAllocation;
                    var remaining = padding.Length() - (newBytesToAdd - oldByteAllocation);

                    session.FreeBlocks.Add(new Segment(padding.Key(), start, remaining));
                }

                if (cachedItemOriginal != null)
                {
                    session.FreeBlocks.Remove(cachedItemOriginal);
                    session.FreeBlocks.Add(new Segment(cachedItemOriginal.Key(), newPositionOnDisk, newBytesToAdd));
                }

                return true;
            }

            // Padding too small to use is passed to MergeFreeBlock, and the later placement steps
            // are tried.
            MergeFreeBlock(padding);
            return false;
        }

        /// <summary>
        /// Grows a record backwards into the Free block that ends at its start. The record's end
        /// stays where it was, and the Free block loses length from its tail.
        /// </summary>
        private bool TryWriteIntoFreeBlock(IStorageStream fileStream, Segment oldWeakRef,
                                           long positionOnDisk, byte[] buffer, int newBytesToAdd,
                                           int oldByteAllocation,
                                           Segment cachedItemOriginal, out long newPositionOnDisk)
        {
            newPositionOnDisk = 0;

            if (oldWeakRef == null || oldWeakRef.Length() + oldByteAllocation < newBytesToAdd)
            {
                return false;
            }

            // The start moves back by the growth. For example, Free at 100 with length 20, a
            // record at 120 and growth from 30 to 40 gives a new start of 110.
            newPositionOnDisk = positionOnDisk - (newBytesToAdd - oldByteAllocation);

            fileStream.Seek(newPositionOnDisk, SeekOrigin.Begin);
            fileStream.WriteByte((byte)DataFormat);
            WriteByteArray(fileStream, buffer);

            //Delete & Reinsert - This is because the old allocation is not the same anymore.
            session.FreeBlocks.Remove(oldWeakRef);

            // In that example the Free block shrinks to start 100 with length 10. An exact fit
            // removes it completely.
            if (oldWeakRef.Length() + oldByteAllocation > newBytesToAdd)
            {
                var remaining = oldWeakRef.Length() - (newBytesToAdd - oldByteAllocation);

                session.FreeBlocks.Add(new Segment(oldWeakRef.Key(), oldWeakRef.Start(), remaining));
            }

            // Inside a transaction the record's Transaction segment is re-added at the moved start
            // with the new size.
            if (cachedItemOriginal != null)
            {
                session.FreeBlocks.Remove(cachedItemOriginal);

                var cachedNonChangedLong = new Segment(
                    cachedItemOriginal.Key(), newPositionOnDisk, newBytesToAdd);

                session.FreeBlocks.Add(cachedNonChangedLong);
            }

            return true;
        }

        /// <summary>
        /// Grows a record forwards into the Free block that starts at its old end. The start is
        /// kept, and the Free block loses length from its front.
        /// </summary>
        private bool TryWriteAtStart(IStorageStream fileStream, Segment deletedItem, long positionOnDisk, byte[] buffer,
            int newBytesToAdd, int oldByteAllocation, Segment cachedItemOriginal, out long newPositionOnDisk)
        {
            newPositionOnDisk = 0;

            if (deletedItem == null || deletedItem.Length() + oldByteAllocation < newBytesToAdd)
            {
                return false;
            }

            newPositionOnDisk = positionOnDisk;

            fileStream.Seek(newPositionOnDisk, SeekOrigin.Begin);
            fileStream.WriteByte((byte)DataFormat);
            WriteByteArray(fileStream, buffer);

            session.FreeBlocks.Remove(deletedItem);

            // Example: a record at 200 grows from 30 to 40 bytes with Free at 230, length 20,
            // after it. The remainder becomes Free at 240 with length 10.
            if (deletedItem.Length() + oldByteAllocation > newBytesToAdd)
            {
                var start = deletedItem.Start() + newBytesToAdd - oldByteAllocation;
                var remaining = deletedItem.Length() - (newBytesToAdd - oldByteAllocation);

                session.FreeBlocks.Add(new Segment(deletedItem.Key(), start, remaining));
            }

            if (cachedItemOriginal != null)
            {
                session.FreeBlocks.Remove(cachedItemOriginal);

                var cachedNonChangedLong = new Segment(
                    cachedItemOriginal.Key(), newPositionOnDisk, newBytesToAdd);

                session.FreeBlocks.Add(cachedNonChangedLong);
            }

            return true;
        }

        /// <summary>
        /// Used when neither neighbouring Free block is large enough alone. The record moves to the
        /// start of the preceding block, and the unused part is kept at the tail of the following
        /// block.
        /// </summary>
        private bool TryWriteBetweenBlocks(IStorageStream fileStream, Segment oldWeakRef,
                                           Segment deletedItem, byte[] buffer, int newBytesToAdd,
                                           int oldByteAllocation,
                                           Segment cachedItemOriginal, out long newPositionOnDisk)
        {
            newPositionOnDisk = 0;

            //Try and merge 2 unused segments into 1
            if (oldWeakRef == null || deletedItem == null ||
                oldWeakRef.Length() + deletedItem.Length() + oldByteAllocation < newBytesToAdd)
            {
                return false;
            }

            // The record now starts where the preceding Free block started, so that block is used
            // up completely.
            newPositionOnDisk = oldWeakRef.Start();

            fileStream.Seek(newPositionOnDisk, SeekOrigin.Begin);
            fileStream.WriteByte((byte)DataFormat);
            WriteByteArray(fileStream, buffer);

            session.FreeBlocks.Remove(oldWeakRef);
            session.FreeBlocks.Remove(deletedItem);

            // Example: Free at 100 with length 5, a record at 105 with 30 bytes, and Free at 135
            // with length 20. A 40-byte record at 100 leaves Free at 140 with length 15.
            if (oldWeakRef.Length() + deletedItem.Length() + oldByteAllocation > newBytesToAdd)
            {
                var start = deletedItem.Start() + newBytesToAdd - oldByteAllocation - oldWeakRef.Length();
                var remaining = deletedItem.Length() - (newBytesToAdd - oldByteAllocation - oldWeakRef.Length());

                session.FreeBlocks.Add(new Segment(deletedItem.Key(), start, remaining));
            }

            if (cachedItemOriginal != null)
            {
                session.FreeBlocks.Remove(cachedItemOriginal);

                var cachedNonChangedLong = new Segment(
                    cachedItemOriginal.Key(), newPositionOnDisk, newBytesToAdd);

                session.FreeBlocks.Add(cachedNonChangedLong);
            }

            return true;
        }

        /// <summary>
        /// Writes a record at a new position, either in a reused Free block or at the end of the
        /// stream, and returns that position. For table-index records the space taken includes
        /// IndexPadding zero bytes after the record, kept as a Padding block so a later update can
        /// grow in place.
        /// </summary>
        private long AppendRecord(IStorageStream fileStream, byte[] buffer, int newBytesToAdd,
            bool typeIsTableIndex)
        {
            if (typeIsTableIndex)
            {
                //IndexPadding is needed if we know there will be an update (changing from null to value) 
                newBytesToAdd = newBytesToAdd + IndexPadding;
            }

            long newPositionOnDisk;
            // The reserved size, including any padding, decides which Free block can be reused.
            var weakRefUnused = session.FreeBlocks.FindBySize(BlockKind.Free, newBytesToAdd) as Segment;
            
            if (!(weakRefUnused is Segment))
            {
                // With no reusable block the record goes at the end of the stream. The Seek is
                // skipped when the position is already at the end.
                newPositionOnDisk = fileStream.Length == fileStream.Position
                                     ? fileStream.Position
                                     : fileStream.Seek(0, SeekOrigin.End);
            }
            else
            {
                //Set to where the reused space starts
                newPositionOnDisk = fileStream.Seek(weakRefUnused.Start(), SeekOrigin.Begin);

                session.FreeBlocks.Remove(weakRefUnused);
                
                // Only the front of a larger Free block is used, and the rest stays free. For
                // example, Free at 500 with length 100 for 66 bytes leaves Free at 566 with length
                // 34.
                if (weakRefUnused.Length() > newBytesToAdd)
                {
                    var remainingSpace =
                        new Segment(
                            weakRefUnused.Key(),
                            weakRefUnused.Start() + newBytesToAdd,
                            weakRefUnused.Length() - newBytesToAdd);

                    session.FreeBlocks.Add(remainingSpace);
                }
            }
            
            fileStream.WriteByte((byte) DataFormat);
            WriteByteArray(fileStream, buffer);

            //We track all new records on a transaction
            if (IsTransactionOpen)
            {
                var weakReference = new Segment(BlockKind.Transaction, newPositionOnDisk, newBytesToAdd);

                session.FreeBlocks.Add(weakReference);
            }

            // The zeros are written right after the record bytes, so the Padding block starts
            // where the encoded record ends. In the example that is newPosition plus 50, with
            // length 16.
            if ((typeIsTableIndex) && (IndexPadding > 0))
            {
                WriteZeros(fileStream, IndexPadding);

                var indexPadding = new Segment(BlockKind.Padding,
                                               newPositionOnDisk + newBytesToAdd - IndexPadding, IndexPadding);

                session.FreeBlocks.Add(indexPadding);
            }
            
            return newPositionOnDisk;
        }

        /// <summary>
        /// Encodes the buffer and stores it, returning the position where the record ended up. With
        /// insertNew false, the stream must already be positioned at the existing record, as
        /// UpdateEntity arranges with a Seek. Inserts, and updates that cannot stay or grow in
        /// place, go to AppendRecord.
        /// </summary>
        private long WriteRecord(IStorageStream fileStream, byte[] buffer, bool insertNew, bool typeIsTableIndex)
        {
            // All size comparisons below use the encoded length, because compression and
            // encryption change the byte count.
            buffer = EncodeBytes(buffer);

            //The total bytes needed on disk
            int newBytesToAdd = GetEncodedLength(buffer);

            //Skip loading the existing
            if (insertNew == false)
            {
                //Position item will be saved in file
                long positionOnDisk = fileStream.Position;

                //The bytes the item allocated last time we saved
                int oldByteAllocation = this.GetRecordLength(fileStream, positionOnDisk);

                // The cached size for this position is dropped because the record is about to
                // change size or move.
                if (blockSizes.ContainsKey(positionOnDisk))
                    blockSizes.Remove(positionOnDisk);
                
                // During a transaction, in-place writing is only done when ContainsIndexKey holds
                // for the position. Any other update is appended, which leaves the old bytes where
                // they are.
                if (!IsTransactionOpen || ContainsIndexKey(positionOnDisk))
                {
                    //Update without a shift
                    if (newBytesToAdd <= oldByteAllocation)
                    {
                        WriteInPlace(fileStream, positionOnDisk, buffer, newBytesToAdd, oldByteAllocation, typeIsTableIndex);
                        return positionOnDisk;
                    }

                    if (TryWriteInPlace(fileStream, positionOnDisk, buffer, newBytesToAdd, oldByteAllocation, typeIsTableIndex, out positionOnDisk))
                    {
                        return positionOnDisk;
                    }
                }
            }

            // Inserts always reach this line. Updates reach it when in-place writing is not
            // allowed or no neighbouring space is large enough.
            return AppendRecord(fileStream, buffer, newBytesToAdd, typeIsTableIndex);
        }

        /// <summary>
        /// Reverses EncodeBytes by decompressing and then decrypting. It follows the format byte
        /// stored in the record rather than the current DataFormat, so records written under an
        /// earlier format setting still decode.
        /// </summary>
        private byte[] ReadRecordBytes(IStorageStream fileStream)
        {
            var dataFormat = (EncodingFormat)fileStream.ReadByte();
            var buffer = ReadByteArray(fileStream);

            //Check if we are compressing
            if (dataFormat == EncodingFormat.Compressed || dataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                buffer = compression.DecompressBytes(buffer);
            }

            //Check if we are Encrypting
            if (dataFormat == EncodingFormat.Encrypted || dataFormat == EncodingFormat.EncryptedAndCompressed)
            {
                session.Encryption.Salt = EncryptionSalt;
                session.Encryption.KeySize = EncryptionKeySize;
                buffer = session.Encryption.DecryptBytes(buffer, EncryptionPassword);
            }

            return buffer;
        }

        /// <summary>
        /// Returns a record's on-disk length and caches it in blockSizes by position. This call
        /// moves the stream position to the record start and then past the length data it reads.
        /// </summary>
        private int GetRecordLength(IStorageStream fileStream, long position)
        {
            if (blockSizes.ContainsKey(position))
                return blockSizes[position];

            //Setup for Read
            fileStream.Seek(position, SeekOrigin.Begin);

            // oldCache holds the size of the current object that is on disk
            var oldCache = ReadRecordLength(fileStream);
            blockSizes.Add(position, oldCache);
            return oldCache;
        }

        /// <summary>
        ///  This is not the length of the byte array that the user passes in.  For example it includes compression,
        /// byte arrary length, encryption, etc
        /// </summary>
        /// <returns></returns>
        private int ReadRecordLength(IStorageStream fileStream)
        {
            // The format byte is read only to step over it, and it is counted as the 1 in the
            // result.
            fileStream.ReadByte();
            return 1 + GetPrefixedSize(fileStream);
        }

        /// <summary>
        ///  This is not the length of the byte array that the user passes in.  For example it includes compression,
        /// byte arrary length, encryption, etc
        /// </summary>
        /// <returns></returns>
        private static int GetEncodedLength(byte[] buffer)
        {
            // Adds 1 for the format byte to the length-prefixed array size, so the result matches
            // what ReadRecordLength reports for the same bytes on disk.
            return 1 + GetPrefixedSize(buffer);
        }

        /// <summary>
        ///  Update the objects PrimaryId column
        /// </summary>
        /// <param name="objectDataIndex"></param>
        private void SaveEntity(Engine objectDataIndex)
        {
            // Throws when the type has no usable primary key. The dirty-flag property may be null.
            var primaryKeyPropertyInfo = GetPrimaryKeyProperty(objectDataIndex.GetEntityType());
            var dirtyFlagPropertyInfo = GetDirtyFlagProperty(objectDataIndex.GetEntityType());

            // The key value decides the path: a new record when it is 0, an update when it is
            // positive, and an exception when it is negative, unless IsModified sends the entity
            // down the insert path first.
            var recordId = Convert.ToInt64(((PropertyInfo)primaryKeyPropertyInfo).GetValue(objectDataIndex.GetEntity(), null));

            if (this.IsModified())
            {
                // The IsModified path inserts under the entity's existing key. The table is
                // registered first because InsertEntity reads tableIds.
                RegisterTableId(objectDataIndex.GetEntityType());

                FireTriggers(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), TriggerAction.BeforeInsert);
                
                //reset the dirty flag.
                if (dirtyFlagPropertyInfo is PropertyInfo)
                {
                    (dirtyFlagPropertyInfo as PropertyInfo).SetValue(objectDataIndex.GetEntity(), false, null);
                }

                InsertEntity(objectDataIndex, recordId);
            }
            else if (recordId == 0)
            {
                FireTriggers(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), TriggerAction.BeforeInsert);

                var dateCreatedPropertyInfo = GetCreatedDateProperty(objectDataIndex.GetEntityType());

                //Set the date created property.
                if (dateCreatedPropertyInfo is PropertyInfo)
                    (dateCreatedPropertyInfo as PropertyInfo).SetValue(objectDataIndex.GetEntity(), DateTime.Now, null);

                var dateUpdatedPropertyInfo = GetModifiedDateProperty(objectDataIndex.GetEntityType());

                //Set the date updated property.
                if (dateUpdatedPropertyInfo is PropertyInfo)
                    dateUpdatedPropertyInfo.SetValue(objectDataIndex.GetEntity(), DateTime.Now, null);

                // The created and updated timestamps are set before the identity is taken, and all
                // of this happens before the constraint check inside InsertEntity.
                recordId = NextIdentity(objectDataIndex.GetEntityType());

                //Set the Primary Key property.
                if (((PropertyInfo) primaryKeyPropertyInfo).PropertyType == typeof (Int32))
                    ((PropertyInfo) primaryKeyPropertyInfo).SetValue(objectDataIndex.GetEntity(), Convert.ToInt32(recordId),
                                                                    null);
                else
                    ((PropertyInfo) primaryKeyPropertyInfo).SetValue(objectDataIndex.GetEntity(), recordId, null);

                //reset the dirty flag.
                if (dirtyFlagPropertyInfo is PropertyInfo)
                {
                    (dirtyFlagPropertyInfo as PropertyInfo).SetValue(objectDataIndex.GetEntity(), false, null);
                }
                
                // The entity already carries its new key and timestamps when it is serialized.
                InsertEntity(objectDataIndex, recordId);
            }
            else if (recordId > 0)
            {
                FireTriggers(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), TriggerAction.BeforeUpdate);

                var dateModifiedPropertyInfo = GetModifiedDateProperty(objectDataIndex.GetEntityType());

                //Set the date updated property.
                if (dateModifiedPropertyInfo is PropertyInfo)
                {
                    (dateModifiedPropertyInfo as PropertyInfo).SetValue(objectDataIndex.GetEntity(), DateTime.Now, null);
                }

                // The updated timestamp has already been set when the change check runs. Only
                // entities reported as changed are written.
                var blnChanged = this.IsEntityChanged(objectDataIndex.GetEntity());

                if (blnChanged)
                {
                    //reset the dirty flag.
                    if (dirtyFlagPropertyInfo is PropertyInfo)
                    {
                        (dirtyFlagPropertyInfo as PropertyInfo).SetValue(objectDataIndex.GetEntity(), false, null);
                    }
                    
                    UpdateEntity(objectDataIndex, recordId);
                }

                // The changed mark is cleared whether or not a write happened.
                objectDataIndex.SetChanged(false);
            }
            else
            {
                throw new NinjaDbProException("The column value for the specified object can not be less than 0");
            }

            objectDataIndex.SetId(recordId);

            //Update on next save..
            changeNotifier.RegisterType(objectDataIndex.GetEntityType());
        }

        /// <summary>
        /// Update the cached bytes for the record
        /// </summary>
        /// <param name="indexData"></param>
        private void UpdateKeyIndex(EntityRecord indexData)
        {
            // The cache entry is keyed by type and record id and holds the serialized bytes. Both
            // insert and update overwrite it so that later reads see the new data.
            string cacheKey = BuildCacheKey(indexData.GetEntityType(), indexData.GetId());
            var cacheEntry = new CacheEntry(indexData.GetBytes());
            storage.Set(cacheKey, cacheEntry);
        }

        /// <summary>
        /// Inserts a new record. Constraints are checked first, so a violation throws before
        /// anything is written. The record is then written as new, its position is added to the
        /// index stream, and the in-memory record and cache are updated.
        /// </summary>
        private void InsertEntity(Engine objectDataIndex, long recordId)
        {
            session.Constraints.CheckInsert(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), recordId);

            byte[] buffer = session.Serializer.Serialize(objectDataIndex.GetEntity(), objectDataIndex.GetEntityType());
            long positionOnDisk = WriteRecord(session.DataStream, buffer, true, objectDataIndex.GetEntityType() == typeof(TableIndex));
            // The table id must already be registered. SaveEntity arranges this through
            // RegisterTableId or NextIdentity.
            int tableId = tableIds[objectDataIndex.GetEntityType()];

            // This is the index-stream AppendRecord overload. It receives the table id, record id
            // and data position.
            AppendRecord(session.IndexStream, tableId, recordId, positionOnDisk);

            objectDataIndex.SetBytes(buffer);
            objectDataIndex.SetPosition(positionOnDisk);
            objectDataIndex.SetId(recordId);
            UpdateKeyIndex((EntityRecord)objectDataIndex);

            // Inside a transaction the index entry is also kept through AddIndexEntry. Otherwise
            // the table's constraint hold is released immediately.
            if (IsTransactionOpen)
            {
                AddIndexEntry(tableId, recordId, positionOnDisk);
            }
            else
            {
                session.Constraints.Release(tableId);
            }

            FireTriggers(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), TriggerAction.AfterInsert);
        }

        /// <summary>
        /// Rewrites an existing record. If it moves, the new position is recorded in indexMap, the
        /// record index and, outside a transaction, the index stream. Both a type with no table id
        /// and a record id not found in the index throw before anything is written.
        /// </summary>
        private void UpdateEntity(Engine objectDataIndex, long recordId)
        {
            if (!tableIds.ContainsKey(objectDataIndex.GetEntityType()))
            {
                throw new NinjaDbProException(DefaultValueAttribute.DeriveKey(null, 1669728817, 8, 2),
                                              objectDataIndex.GetEntityType().Name, recordId);
            }

            int tableId = tableIds[objectDataIndex.GetEntityType()];
            session.Constraints.CheckUpdate(tableId, objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), recordId);

            var recordIndex = GetTable(session.IndexStream) as RecordIndex;
            // FindFirst gives the record's current data position for this table and key.
            long? positionOnDisk = recordIndex.FindFirst(tableId, recordId);

            if (!positionOnDisk.HasValue)
            {
                throw new NinjaDbProException(DefaultValueAttribute.DeriveKey(null, 1669728817, 8, 13),
                                              objectDataIndex.GetEntityType().Name, recordId);
            }

            byte[] buffer = session.Serializer.Serialize(objectDataIndex.GetEntity(), objectDataIndex.GetEntityType());
            // WriteRecord reads the record's position from the stream, so this Seek must come
            // before the call.
            session.DataStream.Seek(positionOnDisk.Value, SeekOrigin.Begin);
            long newPositionOnDisk = WriteRecord(session.DataStream, buffer, false, objectDataIndex.GetEntityType() == typeof(TableIndex));

            //The record moved so track its new position
            if (newPositionOnDisk != positionOnDisk.Value)
            {
                // indexMap maps table id to record id to new position, and it creates the inner
                // dictionary the first time a table has a moved record.
                if (indexMap.ContainsKey(tableId))
                {
                    if (indexMap[tableId].ContainsKey(recordId))
                        indexMap[tableId][recordId] = newPositionOnDisk;
                    else
                        indexMap[tableId].Add(recordId, newPositionOnDisk);
                }
                else
                {
                    indexMap.Add(tableId, new Dictionary<long, long>());
                    indexMap[tableId].Add(recordId, newPositionOnDisk);
                }

                // DeleteCascade is called only when the record moved, and it receives the new
                // position.
                DeleteCascade(tableId, recordId, newPositionOnDisk);

                if (IsTransactionOpen)
                {
                    // Inside a transaction, the Transaction segment at the old position is passed
                    // to MergeFreeBlock.
                    var currentNonChangedVersion = session.FreeBlocks.FindAt(BlockKind.Transaction, positionOnDisk.Value) as Segment;

                    if (currentNonChangedVersion != null)
                    {
                        MergeFreeBlock(currentNonChangedVersion);
                    }
                }
                else
                {
                    // Outside a transaction, the new data position is written over the stored
                    // position in the index stream, at the location FindSecond returns.
                    long? indexPosition = recordIndex.FindSecond(tableId, recordId);

                    if (indexPosition.HasValue)
                    {
                        WriteLongAt(indexPosition.Value, newPositionOnDisk);
                    }
                }

                // The in-memory record index is updated for every move, inside or outside a
                // transaction.
                recordIndex.UpdateSecond(tableId, recordId, newPositionOnDisk);
            }

            objectDataIndex.SetBytes(buffer);
            objectDataIndex.SetPosition(newPositionOnDisk);
            objectDataIndex.SetId(recordId);
            UpdateKeyIndex((EntityRecord)objectDataIndex);

            if (!IsTransactionOpen)
            {
                session.Constraints.Release(tableId);
            }

            FireTriggers(objectDataIndex.GetEntityType(), objectDataIndex.GetEntity(), TriggerAction.AfterUpdate);
        }

        /// <summary>
        /// Overwrites one long in the index stream at an absolute position and leaves the stream
        /// just after it.
        /// </summary>
        private void WriteLongAt(long position, long value)
        {
            session.IndexStream.Seek(position, SeekOrigin.Begin);
            WriteLong(session.IndexStream, value);
        }

        /// <summary>
        /// Writes the first long of an index entry at position, or the second one 8 bytes further
        /// on, which is the width of one long.
        /// </summary>
        private void WriteIdentityAt(long position, long value, bool isFirst)
        {
            session.IndexStream.Seek(isFirst ? position : position + 8, SeekOrigin.Begin);
            WriteLong(session.IndexStream, value);
        }

        #endregion
    }
}

/*
 * Maps entity types to their key, foreign-key, timestamp and flag members by reflection, and
 * stores their serialized bytes in a block-managed storage stream. Each reflection lookup is
 * cached per type in a static dictionary under that dictionary's lock, and misses are cached as
 * null or as empty lists. A stored record is one format byte followed by a length-prefixed byte
 * array. The session's block index tracks free, padding and transaction-pending regions so
 * rewritten records can reuse space before the stream grows. SaveEntity ties these together: it
 * picks insert or update from the key value, stamps dates and ids, fires triggers and records the
 * change.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Collections;
using System.IO;
using KellermanSoftware.Serialization;
using System.Linq.Expressions;
using System.Xml.Serialization;
namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Caches a list of fields that carry ForeignKeyAttribute, each with the Relationship of
        /// its first attribute. An empty list is cached too, so types without foreign keys are
        /// scanned once; callers receive the cached list itself.
        /// </summary>
        private static IEnumerable<KeyValuePair<FieldInfo, Relationship>> GetForeignKeyFields(Type c) { lock (fieldRelationships) { if (fieldRelationships.ContainsKey(c)) return fieldRelationships[c]; var d = new List<KeyValuePair<FieldInfo, Relationship>>(); foreach (var e in GetCachedFields(c)) { var f = ((MemberInfo)(e as FieldInfo)).GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[]; if (f is ForeignKeyAttribute[] && (f as ForeignKeyAttribute[]).Length > 0) { d.Add(new KeyValuePair<FieldInfo, Relationship>(e as FieldInfo, (f as ForeignKeyAttribute[])[0].Relationship)); } } fieldRelationships.Add(c, d as List<KeyValuePair<FieldInfo, Relationship>>); return d as IEnumerable<KeyValuePair<FieldInfo, Relationship>>; } }
        /// <summary>
        /// Same scan and caching as GetForeignKeyFields, but over the type's cached properties.
        /// </summary>
        private static IEnumerable<KeyValuePair<PropertyInfo, Relationship>> GetForeignKeyProperties(Type c) { lock (foreignPropertyCache) { if (foreignPropertyCache.ContainsKey(c)) return foreignPropertyCache[c]; var d = new List<KeyValuePair<PropertyInfo, Relationship>>(); foreach (var e in GetCachedProperties(c)) { var f = ((MemberInfo)(e as PropertyInfo)).GetCustomAttributes(typeof(ForeignKeyAttribute), false) as ForeignKeyAttribute[]; if (f is ForeignKeyAttribute[] && (f as ForeignKeyAttribute[]).Length > 0) { d.Add(new KeyValuePair<PropertyInfo, Relationship>(e as PropertyInfo, (f as ForeignKeyAttribute[])[0].Relationship)); } } foreignPropertyCache.Add(c, d as List<KeyValuePair<PropertyInfo, Relationship>>); return d as IEnumerable<KeyValuePair<PropertyInfo, Relationship>>; } }
        /// <summary>
        /// Looks up the key in three steps: the cache, a PrimaryKeyAttribute property, then a
        /// name-based int/long property. The two helpers add to primaryKeyCache and rely on this
        /// lock being held. A failed lookup is not cached, so every call for a keyless type rescans
        /// and then throws with the type name as argument.
        /// </summary>
        internal static PropertyInfo GetPrimaryKey(Type c) { lock (primaryKeyCache) { if (primaryKeyCache.ContainsKey(c)) return primaryKeyCache[c]; if (TryFindPrimaryKey(c)) return primaryKeyCache[c]; if (TryFindIdProperty(c)) return primaryKeyCache[c]; } ; throw new NinjaDbProException(IgnoreColumnAttribute.DecodeName(1086177995, 1, c, 9), new object[] { c.Name }); }
        /// <summary>
        /// Takes the first property marked PrimaryKeyAttribute (inherit false) whatever its type.
        /// It writes to primaryKeyCache without locking, so it must only run inside GetPrimaryKey's
        /// lock.
        /// </summary>
        private static bool TryFindPrimaryKey(Type c) { foreach (MemberInfo e in GetCachedProperties(c)) { if ((e as PropertyInfo).GetCustomAttributes(typeof(PrimaryKeyAttribute), false).Length > 0) { primaryKeyCache.Add(c, e as PropertyInfo); return true; } } ; return false; }
        /// <summary>
        /// Accepts a property whose name equals one of two fixed names, or the type name plus one
        /// of two suffixes, and only when its type is int or long. The first match in property
        /// order wins; a matching name of another type is skipped.
        /// </summary>
        private static bool TryFindIdProperty(Type c) { foreach (var d in GetCachedProperties(c)) { if ((d as PropertyInfo).Name == Caching.CacheStore.ResolveString(31, 3, c, 587874761) || (d as PropertyInfo).Name == Caching.CacheStore.ResolveString(14, 2, c, 587874765) || (d as PropertyInfo).Name == c.Name + Caching.CacheStore.ResolveString(8, 1, typeof(BaseSingleIndex<,>), 587874763) || (d as PropertyInfo).Name == c.Name + Caching.CacheStore.ResolveString(26, 2, c, 587874765)) { if ((d as PropertyInfo).PropertyType == typeof(int) || (d as PropertyInfo).PropertyType == typeof(long)) { primaryKeyCache.Add(c, d as PropertyInfo); return true; } } } ; return false; }
        /// <summary>
        /// Picks the first property with the matching name, no DisableAutoAttribute (inherit true)
        /// and type DateTime or DateTime?. SaveEntity sets it to DateTime.Now on insert only. A
        /// null result is cached as well.
        /// </summary>
        private static PropertyInfo GetCreatedDateProperty(Type c) { lock (createdDateCache) { if (createdDateCache.ContainsKey(c)) return createdDateCache[c]; foreach (var e in GetCachedProperties(c)) { if ((e as PropertyInfo).Name == IgnoreColumnAttribute.DecodeTypeName(c, 722060180, 7) && (e as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0) { if ((e as PropertyInfo).PropertyType == typeof(DateTime) || (e as PropertyInfo).PropertyType == typeof(DateTime?)) { createdDateCache.Add(c, e as PropertyInfo); return e as PropertyInfo; } } } ; createdDateCache.Add(c, null); return null; } }
        /// <summary>
        /// Same rules as GetCreatedDateProperty under a different name. SaveEntity sets this
        /// property to DateTime.Now on both insert and update.
        /// </summary>
        private static PropertyInfo GetModifiedDateProperty(Type c) { lock (modifiedDateCache) { if (modifiedDateCache.ContainsKey(c)) return modifiedDateCache[c]; foreach (var e in GetCachedProperties(c)) { if ((e as PropertyInfo).Name == IsolatedStorageDatabase.DecodeString('[', 1, 1848716335, null) && (e as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0) { if ((e as PropertyInfo).PropertyType == typeof(DateTime) || (e as PropertyInfo).PropertyType == typeof(DateTime?)) { modifiedDateCache.Add(c, e as PropertyInfo); return e as PropertyInfo; } } } ; modifiedDateCache.Add(c, null); return null; } }
        /// <summary>
        /// Finds a bool or bool? property by name unless it is marked DisableAutoAttribute, caching
        /// null when there is none.
        /// </summary>
        private static PropertyInfo GetActiveFlagProperty(Type c) { lock (activeFlagCache) { if (activeFlagCache.ContainsKey(c)) return activeFlagCache[c]; foreach (var e in GetCachedProperties(c)) { if ((e as PropertyInfo).Name == Caching.CacheStore.ResolveString(10, 0, c, 587874756) && (e as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0) { if ((e as PropertyInfo).PropertyType == typeof(bool) || (e as PropertyInfo).PropertyType == typeof(bool?)) { activeFlagCache.Add(c, e as PropertyInfo); return e as PropertyInfo; } } } ; activeFlagCache.Add(c, null); return null; } }
        /// <summary>
        /// Same lookup as GetActiveFlagProperty under another name. SaveEntity sets this flag to
        /// false before every insert or changed update.
        /// </summary>
        private static PropertyInfo GetSecondaryFlagProperty(Type c) { lock (secondaryFlagCache) { if (secondaryFlagCache.ContainsKey(c)) return secondaryFlagCache[c]; foreach (var e in GetCachedProperties(c)) { if ((e as PropertyInfo).Name == Caching.IndexManager.DecodeString(1689368170, 6, null) && (e as PropertyInfo).GetCustomAttributes(typeof(DisableAutoAttribute), true).Length == 0) { if ((e as PropertyInfo).PropertyType == typeof(bool) || (e as PropertyInfo).PropertyType == typeof(bool?)) { secondaryFlagCache.Add(c, e as PropertyInfo); return e as PropertyInfo; } } } ; secondaryFlagCache.Add(c, null); return null; } }
        /// <summary>
        /// Later calls increment the in-memory counter. The first call for a registered type scans
        /// the stored keys of its table: stored keys {3, 7} give 8, then 9, and no keys give 1. An
        /// unregistered type is registered and starts at 1.
        /// </summary>
        private long GenerateNextId(Type c) { if (lastIds.ContainsKey(c)) { lastIds[c] = (lastIds as Dictionary<Type, long>)[c] + 1; return lastIds[c]; } if (tableIds.ContainsKey(c)) { var d = LoadValueCache(storageStream); var e = d.GetKeys(tableIds[c]); long f = (e as List<long>).Count == 0 ? 1 : (e as List<long>).Max() + 1; lastIds.Add(c, f); return f; } RegisterType(c); lastIds.Add(c, 1); return 1; }
        /// <summary>
        /// Assigns the next table id as the largest existing id plus one: ids {1, 4} give 5, and an
        /// empty map gives 1. The data file is rewritten so the new mapping is persisted;
        /// already-registered types return immediately.
        /// </summary>
        private void RegisterType(Type c) { if (tableIds.ContainsKey(c)) return; int d = 0; foreach (var e in tableIds.Values) { if (e > d) { d = e; } } ; tableIds.Add(c, d + 1); RewriteDataFile(false); }
        /// <summary>
        /// Encrypts first, then compresses, and ReadRecord undoes these in the reverse order. Salt
        /// and key size are pushed onto the shared session encryption before every call. An
        /// encrypted format with a null or empty password throws.
        /// </summary>
        private byte[] EncodeBytes(byte[] c) { if (DataFormat == EncodingFormat.Encrypted || DataFormat == EncodingFormat.EncryptedAndCompressed) { if (String.IsNullOrEmpty(EncryptionPassword)) { throw new NinjaDbProException(Caching.IndexManager.DecodeString(1689368190, 4, null), new object[0]); } ; session.Encryption.Salt = EncryptionSalt; session.Encryption.KeySize = EncryptionKeySize; c = session.Encryption.EncryptBytes(c, EncryptionPassword); } ; if (DataFormat == EncodingFormat.Compressed || DataFormat == EncodingFormat.EncryptedAndCompressed) { c = compressor.CompressBytes(c); } return c; }
        private void WriteInPlace(IStorageStream c, long x, byte[] y, int @as, int bn, bool bo) { c.Seek(x, SeekOrigin.Begin); c.WriteByte((byte)DataFormat); WriteByteArray(c, y); if (@as < bn) { object bp = null; if (bo) { bp = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Padding, x + bn); } ; if (!(bp is Caching.IndexEntry)) { bp = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Free, (long)x + bn); } ; if (bp == null) { object bq = new Caching.IndexEntry(Caching.BlockKind.Free, x + @as, (long)bn - @as); session.BlockIndex.Add2(bq as Caching.IndexEntry); } else { session.BlockIndex.Remove2(bp as Caching.IndexEntry); long br = (bp as Caching.IndexEntry).Position - (bn - @as); long bs = (bp as Caching.IndexEntry).RecordId + bn - @as; var bu = new Caching.IndexEntry((bp as Caching.IndexEntry).Key, br, bs); session.BlockIndex.Add2(bu); } ; if (IsTransactionOpen) { var bv = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Pending, x); if (bv is Caching.IndexEntry) { session.BlockIndex.Remove2(bv as Caching.IndexEntry); var bw = new Caching.IndexEntry((bv as Caching.IndexEntry).Key, (bv as Caching.IndexEntry).Position, @as); session.BlockIndex.Add2(bw); } ; } ; } ; }
        /// <summary>
        /// Handles a record that outgrew its slot by trying, in order: the padding right after it
        /// (only when bo), a free block ending at x, a free block starting at x + bn, then both
        /// free blocks together. The pending entry is fetched once so whichever strategy wins can
        /// move and resize it. False sends the caller to AppendBytes.
        /// </summary>
        private bool TryWriteIntoFreeSpace(IStorageStream c, long x, byte[] y, int @as, int bn, bool bo, out long bp) { object bq = null; if (IsTransactionOpen) { bq = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Pending, x); } ; if (bo && TryWriteIntoFollowingBlock(c, x, y, @as, bn, bq as Caching.IndexEntry, out bp)) { return true; } ; object br = session.BlockIndex.FindByCompositeKey(Caching.BlockKind.Free, x); if (TryWriteIntoPrecedingBlock(c, br as Caching.IndexEntry, x, y, @as, bn, bq as Caching.IndexEntry, out bp)) { return true; } ; object bs = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Free, (long)x + bn); if (TryWriteIntoBlockStart(c, bs as Caching.IndexEntry, x, y, @as, bn, bq as Caching.IndexEntry, out bp)) { return true; } ; return TryWriteBetweenBlocks(c, br as Caching.IndexEntry, bs as Caching.IndexEntry, y, @as, bn, bq as Caching.IndexEntry, out bp); }
        /// <summary>
        /// Grows the record into the padding block at x + bn when padding plus old length covers
        /// the new length. Example: old 50, new 70 and padding 30 leave padding of 10 at x + 70. If
        /// the padding is too small, it is released and false is returned, so this padding is not
        /// tried again.
        /// </summary>
        private bool TryWriteIntoFollowingBlock(IStorageStream c, long x, byte[] y, int @as, int bn, Caching.IndexEntry bo, out long bp) { object bq; bp = 0; bq = session.BlockIndex.FindByPrimaryKey(Caching.BlockKind.Padding, x + bn); if (!(bq is Caching.IndexEntry)) { return false; } ; if ((bq as Caching.IndexEntry).RecordId + bn >= @as) { bp = x; c.Seek(bp, SeekOrigin.Begin); c.WriteByte((byte)DataFormat); WriteByteArray(c, y); session.BlockIndex.Remove2(bq as Caching.IndexEntry); if ((bq as Caching.IndexEntry).RecordId + bn > @as) { long br = (bq as Caching.IndexEntry).Position + @as - bn; long bs = (bq as Caching.IndexEntry).RecordId - (@as - bn); var bu = new Caching.IndexEntry((bq as Caching.IndexEntry).Key, br, bs); session.BlockIndex.Add2(bu); } ; if (bo != null) { session.BlockIndex.Remove2(bo); var bw = new Caching.IndexEntry(bo.Key, bp, @as); session.BlockIndex.Add2(bw); } ; return true; } else { ReleaseBlock((bq as Caching.IndexEntry)); return false; } }
        /// <summary>
        /// Uses a free block ending at y and shifts the record start back by bn - bo so it still
        /// ends where the old slot ended. Example: free 40 at 900 and a record at 940 growing from
        /// 30 to 50 is written at 920, leaving free 20 at 900. The block keeps its position and
        /// loses length from its end.
        /// </summary>
        private bool TryWriteIntoPrecedingBlock(IStorageStream c, Caching.IndexEntry x, long y, byte[] @as, int bn, int bo, Caching.IndexEntry bp, out long bq) { bq = 0; if (x == null || (long)x.RecordId + bo < bn) { return false; } ; bq = y - (bn - bo); c.Seek(bq, SeekOrigin.Begin); c.WriteByte((byte)DataFormat); WriteByteArray(c, @as); session.BlockIndex.Remove2(x); if ((long)x.RecordId + bo > bn) { long br = x.RecordId - (bn - bo); var bs = new Caching.IndexEntry(x.Key, x.Position, br); session.BlockIndex.Add2(bs); } ; if (bp != null) { session.BlockIndex.Remove2(bp); var bu = new Caching.IndexEntry(bp.Key, bq, bn); session.BlockIndex.Add2(bu); } ; return true; }
        /// <summary>
        /// Writes at the same position and takes the extra bn - bo bytes from the start of the
        /// following free block. That block moves forward and shrinks by the same amount, or
        /// disappears when used exactly.
        /// </summary>
        private bool TryWriteIntoBlockStart(IStorageStream c, Caching.IndexEntry x, long y, byte[] @as, int bn, int bo, Caching.IndexEntry bp, out long bq) { bq = 0; if (x == null || (long)x.RecordId + bo < bn) { return false; } ; bq = y; c.Seek(bq, SeekOrigin.Begin); c.WriteByte((byte)DataFormat); WriteByteArray(c, @as); session.BlockIndex.Remove2(x); if ((long)x.RecordId + bo > bn) { long br = x.Position + bn - bo; long bs = x.RecordId - (bn - bo); var bu = new Caching.IndexEntry(x.Key, br, bs); session.BlockIndex.Add2(bu); } ; if (bp != null) { session.BlockIndex.Remove2(bp); var bv = new Caching.IndexEntry(bp.Key, bq, bn); session.BlockIndex.Add2(bv); } ; return true; }
        /// <summary>
        /// Combines the preceding free block, the old slot and the following free block, writing
        /// from the preceding block's start. The preceding block is consumed whole; the rest comes
        /// from the follower. Example: free 10, slot 30, free 40, new 60 takes 20 from the
        /// follower, whose start moves by 20 and length drops to 20.
        /// </summary>
        private bool TryWriteBetweenBlocks(IStorageStream c, Caching.IndexEntry x, Caching.IndexEntry y, byte[] @as, int bn, int bo, Caching.IndexEntry bp, out long bq) { bq = 0; if (x == null || y == null || (long)x.RecordId + y.RecordId + bo < bn) { return false; } ; bq = x.Position; c.Seek(bq, SeekOrigin.Begin); c.WriteByte((byte)DataFormat); WriteByteArray(c, @as); session.BlockIndex.Remove2(x); session.BlockIndex.Remove2(y); if ((long)x.RecordId + y.RecordId + bo > bn) { long br = y.Position + bn - bo - x.RecordId; long bs = y.RecordId - (bn - bo - x.RecordId); var bu = new Caching.IndexEntry(y.Key, br, bs); session.BlockIndex.Add2(bu); } ; if (bp != null) { session.BlockIndex.Remove2(bp); var bv = new Caching.IndexEntry(bp.Key, bq, bn); session.BlockIndex.Add2(bv); } ; return true; }
        private long AppendBytes(IStorageStream c, byte[] x, int y, bool @as) { object bn; if (@as) { y += IndexPadding; } ; bn = session.BlockIndex.FindFirstFrom(Caching.BlockKind.Free, y); long bo; if (!(bn is Caching.IndexEntry)) { if (c.Length == c.Position) { bo = c.Position; } else { bo = c.Seek(0, SeekOrigin.End); } ; } else { bo = c.Seek((bn as Caching.IndexEntry).Position, SeekOrigin.Begin); session.BlockIndex.Remove2(bn as Caching.IndexEntry); if ((bn as Caching.IndexEntry).RecordId > y) { var bp = new Caching.IndexEntry((bn as Caching.IndexEntry).Key, (bn as Caching.IndexEntry).Position + y, (bn as Caching.IndexEntry).RecordId - y); session.BlockIndex.Add2(bp); } ; } ; c.WriteByte((byte)DataFormat); WriteByteArray(c, x); if (IsTransactionOpen) { var bq = new Caching.IndexEntry(Caching.BlockKind.Pending, bo, y); session.BlockIndex.Add2(bq); } ; if (@as && IndexPadding > 0) { WritePadding(c, IndexPadding); var bq = new Caching.IndexEntry(Caching.BlockKind.Padding, bo + y - IndexPadding, IndexPadding); session.BlockIndex.Add2(bq as Caching.IndexEntry); } ; return bo; }
        /// <summary>
        /// With y false, the stream must already sit at the existing record, whose position is read
        /// from c.Position. Its cached length is dropped because the write changes it. The old slot
        /// is reused only outside a transaction or when it was written within the open one;
        /// otherwise, and for new records, the bytes are appended elsewhere.
        /// </summary>
        private long WriteRecord(IStorageStream c, byte[] x, bool y, bool @as) { x = EncodeBytes(x); int bn = ComputeRecordLength(x); if (!y) { long bo = c.Position; int bp = GetRecordLength(c, bo); if (session.RecordLengths.ContainsKey(bo)) { session.RecordLengths.Remove(bo); } ; if (!IsTransactionOpen || IsPendingInTransaction(bo)) { if (bn <= bp) { WriteInPlace(c, bo, x, bn, bp, @as); return bo; } else if (TryWriteIntoFreeSpace(c, bo, x, bn, bp, @as, out bo)) { return bo; } ; } ; } ; return AppendBytes(c, x, bn, @as); }
        /// <summary>
        /// Takes the format from the record's own leading byte, not from the current DataFormat, so
        /// records written in other formats still decode. It decompresses before decrypting, using
        /// the current password, salt and key size.
        /// </summary>
        private byte[] ReadRecord(IStorageStream c) { EncodingFormat x = (EncodingFormat)c.ReadByte(); byte[] y = ReadByteArray(c); if (x == EncodingFormat.Compressed || x == EncodingFormat.EncryptedAndCompressed) { y = compressor.DecompressBytes(y as byte[]); } ; if (x == EncodingFormat.Encrypted || x == EncodingFormat.EncryptedAndCompressed) { session.Encryption.Salt = EncryptionSalt; session.Encryption.KeySize = EncryptionKeySize; y = session.Encryption.DecryptBytes(y as byte[], EncryptionPassword); } ; return y as byte[]; }
        /// <summary>
        /// Caches lengths by stream position. On a miss it leaves the stream just past the length
        /// prefix; WriteRecord removes the entry before rewriting so stale lengths are not reused.
        /// </summary>
        private int GetRecordLength(IStorageStream c, long x) { if (session.RecordLengths.ContainsKey(x)) { return session.RecordLengths[x]; } ; c.Seek(x, SeekOrigin.Begin); int y = ReadRecordLength(c); session.RecordLengths.Add(x, y); return y; }
        /// <summary>
        /// Skips the format byte and counts it as the 1, matching ComputeRecordLength for the same
        /// stored record.
        /// </summary>
        private int ReadRecordLength(IStorageStream c) { c.ReadByte(); return 1 + ReadByteArrayLength(c); }
        /// <summary>
        /// One format byte plus the encoded byte-array length, the same units ReadRecordLength
        /// returns.
        /// </summary>
        private static int ComputeRecordLength(byte[] c) { return 1 + GetByteArrayLength(c); }
        /// <summary>
        /// Chooses the path from the key value. During a rebuild it re-inserts with the existing
        /// key, skipping dates and id generation. Key 0 means insert: both dates are stamped and a
        /// new id is assigned, narrowed with Convert.ToInt32 for int keys, which throws beyond int
        /// range. A positive key updates only when HasChanges reports changes, but the modified
        /// date is set and the changed flag cleared either way. A negative key throws. Every
        /// non-throwing path sets the version to the key and registers the type with the change
        /// tracker.
        /// </summary>
        private void SaveEntity(Caching.ColumnMetadata2 c) { var x = GetPrimaryKey(c.GetDataType()); var y = GetSecondaryFlagProperty(c.GetDataType()); long @as = Convert.ToInt64((x as PropertyInfo).GetValue(c.Value(), null)); if (IsRebuilding()) { RegisterType(c.GetDataType()); FireTriggers(c.GetDataType(), c.Value(), TriggerAction.BeforeInsert); if (y as PropertyInfo != null) { (y as PropertyInfo).SetValue(c.Value(), false, null); } ; InsertRecord(c, @as); } else if (@as == 0) { FireTriggers(c.GetDataType(), c.Value(), TriggerAction.BeforeInsert); object bn = GetCreatedDateProperty(c.GetDataType()); if (bn is PropertyInfo) { (bn as PropertyInfo).SetValue(c.Value(), DateTime.Now, null); } ; var bo = GetModifiedDateProperty(c.GetDataType()); if (bo as PropertyInfo != null) { (bo as PropertyInfo).SetValue(c.Value(), DateTime.Now, null); } ; @as = GenerateNextId(c.GetDataType()); if ((x as PropertyInfo).PropertyType == typeof(int)) { (x as PropertyInfo).SetValue(c.Value(), Convert.ToInt32(@as), null); } else { (x as PropertyInfo).SetValue(c.Value(), @as, null); } ; if (y is PropertyInfo) { (y as PropertyInfo).SetValue(c.Value(), false, null); } ; InsertRecord(c, @as); } else if (@as > 0) { FireTriggers(c.GetDataType(), c.Value(), TriggerAction.BeforeUpdate); object bn = GetModifiedDateProperty(c.GetDataType()); if (bn is PropertyInfo) { (bn as PropertyInfo).SetValue(c.Value(), DateTime.Now, null); } ; bool bo = HasChanges(c.Value()); if (bo) { if (y as PropertyInfo != null) { (y as PropertyInfo).SetValue(c.Value(), false, null); } ; UpdateRecord(c, @as); } ; c.SetChanged(false); } else { throw new NinjaDbProException(Caching.CacheStore.ResolveString(11, 5, typeof(FullTextIndex<>.KeywordSearchContext.KeywordMatchContext), 587874773), new object[0]); } ; c.SetVersion(@as); changeTracker.RegisterChange(c.GetDataType()); }
    }
}

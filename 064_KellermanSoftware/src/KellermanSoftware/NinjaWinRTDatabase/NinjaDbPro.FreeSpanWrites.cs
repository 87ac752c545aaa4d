using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro: IDisposable
    {
        /// <summary>
        /// Writes the record at offset w, then, when it shrank from p to v bytes (v &lt; p),
        /// returns the tail p - v to free space and trims any transaction entry for w to the new
        /// length v.
        /// </summary>
        private async Task SaveRecordAsync(IStorageStream L, long w, byte[] s, int v, int p, bool b)
        {
            L.Seek(w);
            Task ByteAsync = L.WriteByteAsync((byte)DataFormat);
            await ByteAsync.ConfigureAwait(false);
            Task task = StreamWriter.WriteBytesAsync(L, s);
            await task.ConfigureAwait(false);
            // Nothing was freed when the new length is equal or larger, so the bookkeeping stays
            // as it is.
            if (v >= p)
                return;
            CacheEntry2 storageInformation = null;
            // With b set, a used entry that starts right after the old end is looked up first; a
            // reusable entry at that offset is the fallback.
            if (b)
                storageInformation = databaseContext.Writer.FindByIdPriority(FieldType.UsedStorage, w + (long)p);
            if (storageInformation == null)
                storageInformation = databaseContext.Writer.FindByIdPriority(FieldType.ResuableStorage, w + (long)p);
            // No neighbour starts at the old end, so the tail becomes a free entry of its own at w
            // + v. Example: w = 100, v = 30, p = 50 gives an entry at 130 of length 20.
            if (storageInformation == null)
            {
                CacheEntry2 freeEntry = new CacheEntry2(FieldType.ResuableStorage, w + (long)v, p - v);
                databaseContext.Writer.Add2(freeEntry);
            }
            else
            {
                // The neighbour is removed before the grown entry is added, so the same space is
                // never listed twice.
                databaseContext.Writer.Remove(storageInformation);
                // The neighbour is moved back by p - v and grown by the same amount, which joins
                // the freed tail to it.
                long num = storageInformation.Id - (long)(p - v);
                long num2 = storageInformation.Priority + p - v;
                CacheEntry2 mergedEntry = new CacheEntry2(storageInformation.Key, num, num2);
                databaseContext.Writer.Add2(mergedEntry);
            }
            if (IsTransactionOpen)
            {
                CacheEntry2 storageInformation2 = databaseContext.Writer.FindByIdPriority(FieldType.UsedStorageInTransaction, w);
                if (storageInformation2 != null)
                {
                    databaseContext.Writer.Remove(storageInformation2);

                    // The transaction entry keeps its key and offset, and its length becomes v.
                    CacheEntry2 storageInformation3 = new CacheEntry2(storageInformation2.Key, storageInformation2.Id, v);
                    databaseContext.Writer.Add2(storageInformation3);
                }
            }
        }

        /// <summary>
        /// Tries, in order, an in-place write (only when b is set), then a reusable entry found by
        /// k, then a reusable entry at p + v, then LookupKeyAsync. The first success returns its
        /// offset.
        /// </summary>
        private async Task<Tuple<bool, long>> FindSegmentAsync(IStorageStream L, long p, byte[] w, int s, int v, bool b)
        {
            CacheEntry2 k = null;
            if (IsTransactionOpen)
            {
                k = databaseContext.Writer.FindByIdPriority(FieldType.UsedStorageInTransaction, p);
            }
            Tuple<bool, long> TDSO = b ? await TryReadBlockAsync(L, p, w, s, v, k).ConfigureAwait(false) : Tuple.Create<bool, long>(false, 0L);
            if (b && TDSO.Item1)
            {
                return Tuple.Create<bool, long>(true, TDSO.Item2);
            }
            CacheEntry2 tdS = databaseContext.Writer.Find(FieldType.ResuableStorage, p);
            TDSO = await GrowIntoPreviousBlockAsync(L, tdS, p, w, s, v, k).ConfigureAwait(false);
            if (TDSO.Item1)
            {
                return Tuple.Create<bool, long>(true, TDSO.Item2);
            }
            CacheEntry2 storageInformation = databaseContext.Writer.FindByIdPriority(FieldType.ResuableStorage, p + (long)v);
            TDSO = await GrowIntoNextBlockAsync(L, storageInformation, p, w, s, v, k).ConfigureAwait(false);
            if (TDSO.Item1)
            {
                return Tuple.Create<bool, long>(true, TDSO.Item2);
            }
            Tuple<bool, long> result = await GrowIntoSurroundingBlocksAsync(L, tdS, storageInformation, w, s, v, k).ConfigureAwait(false);
            return result;
        }

        private async Task<Tuple<bool, long>> TryReadBlockAsync(IStorageStream L, long K, byte[] w, int s, int v, CacheEntry2 stg)
        {
            long num = 0L;
            CacheEntry2 storageInformation = databaseContext.Writer.FindByIdPriority(FieldType.UsedStorage, K + (long)v);
            if (storageInformation == null)
            {
                return Tuple.Create<bool, long>(false, num);
            }
            // The used entry after the record, together with the record's v bytes, is too small to
            // hold s bytes.
            if (storageInformation.Priority + v < s)
            {
                MergeInterval(storageInformation);
                return Tuple.Create<bool, long>(false, num);
            }
            num = K;
            L.Seek(num);
            Task ByteAsync = L.WriteByteAsync((byte)DataFormat);
            await ByteAsync.ConfigureAwait(false);
            Task task = StreamWriter.WriteBytesAsync(L, w);
            await task.ConfigureAwait(false);
            databaseContext.Writer.Remove(storageInformation);
            // Any space left beyond s bytes is put back with its start moved forward and its
            // length cut by s - v.
            if (storageInformation.Priority + v > s)
            {
                long num2 = storageInformation.Id + s - v;
                long num3 = storageInformation.Priority - (s - v);
                CacheEntry2 remainder = new CacheEntry2(storageInformation.Key, num2, num3);
                databaseContext.Writer.Add2(remainder);
            }
            if (stg != null)
            {
                databaseContext.Writer.Remove(stg);
                CacheEntry2 storageInformation2 = new CacheEntry2(stg.Key, num, s);
                databaseContext.Writer.Add2(storageInformation2);
            }
            return Tuple.Create<bool, long>(true, num);
        }
    }
}

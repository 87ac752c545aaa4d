/*
 * Wraps a byte payload with its length and last-access time; Size is 0 when the payload is null,
 * so store totals stay consistent.
 */
using System;
using TortaliaSoftware.NinjaDatabasePro;

#pragma warning disable 1591

namespace Caching
{
    internal sealed class CacheEntry
    {
        public byte[] Data { get; private set; }

        public long Size { get; private set; }

        public DateTime LastAccessed { get; set; }

        public CacheEntry(byte[] data)
        {
            LastAccessed = DateTime.Now;
            Data = data;
            Size = 0;

            if (Data != null)
                Size = Data.Length;
        }
    }
}

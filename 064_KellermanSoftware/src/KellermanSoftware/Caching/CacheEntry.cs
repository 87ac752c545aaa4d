/*
 * Wraps a byte array as one cache entry with a timestamp. The entry's size is fixed from the
 * array's length at construction, and only the timestamp can change afterwards. CacheManager uses
 * that size to keep its running total and the timestamp to decide when an entry expires.
 */
using System;
using System.Runtime.CompilerServices;
using KellermanSoftware.NinjaWinRTDatabase;

namespace KellermanSoftware.Caching
{
    internal sealed class CacheEntry
    {

        private byte[] data;

        private long size;

        private RandomAccessStreamAdapter.TimestampHolder timestamp = new RandomAccessStreamAdapter.TimestampHolder();

        public CacheEntry (byte[] value)
        {
            // A new entry starts its age from the time returned here, so CacheManager treats it as
            // fresh until it is read or swept.
            SetTimestamp(MemoryStorageStream.GetTimestamp('Ƙ', 419));
            SetData(value);
            // A null array counts as zero bytes, so it adds nothing to the cache's running size.
            SetSize(value == null ? 0 : value.Length);
        }
        internal sealed class EntryDescriptor
        {
            internal byte[] bytes;
            internal Relationship? relationship;
            internal Type valueType;
            internal long length;

            internal EntryDescriptor()
            {
            }
        }

        [SpecialName]
        public byte[] GetData()
        {
            // Returns the array handed to the constructor, or null if none was given.
            return data;
        }

        [SpecialName]
        private void SetData(byte[] value)
        {
            data = value;
        }

        [SpecialName]
        public long GetSize()
        {
            return size;
        }

        [SpecialName]
        private void SetSize(long value)
        {
            size = value;
        }

        [SpecialName]
        public DateTime GetTimestamp()
        {
            return timestamp.Timestamp;
        }

        [SpecialName]
        public void SetTimestamp(DateTime value)
        {
            // The timestamp lives in a holder object, so setting it replaces only the holder's
            // value and not the holder.
            timestamp.Timestamp = value;
        }
    }
}

/*
 * Wraps a byte array with its length as Size (0 for null) and a LastUsed time. LastUsed is set at
 * creation; SimpleCache refreshes it on Load and compares it during expiry.
 */
using System;
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Stores serialized data
    /// </summary>
    internal sealed class SimpleCacheItem
    {
        public SimpleCacheItem(byte[] bytes)
        {
            LastUsed = DateTime.Now;
            Bytes = bytes;
            Size = bytes == null ? 0 : bytes.Length;
        }

        public byte[] Bytes { get; private set; }

        public long Size { get; private set; }

        public DateTime LastUsed { get; set; }

    }
}

/*
 * Wraps a byte array with its length and a last-access time, so that a byte-limited cache can add
 * up sizes and drop idle entries. The size is fixed when the entry is built, but the access time
 * can still be changed.
 */
using System;
using System.Runtime.InteropServices;

#pragma warning disable 1591
#pragma warning disable 0219
namespace Caching.Internal
{
    sealed internal class CacheEntry
    {
        [StructLayout(LayoutKind.Auto)]
        internal struct TypeHolder
        {
            internal Type ItemType;
        }

        byte[] m_data;
        long m_size;
        LayoutTexts.TimeBox m_lastAccess = new LayoutTexts.TimeBox();

        public byte[] Data
        {
            get { return this.m_data; }
            private set { this.m_data = value; }
        }

        public long Size
        {
            get { return this.m_size; }
            private set { this.m_size = value; }
        }

        public DateTime LastAccess
        {
            get { return this.m_lastAccess.Ⴅ; }
            set { this.m_lastAccess.Ⴅ = value; }
        }

        /// <summary>
        /// A null array gives a Size of 0, so the entry adds nothing to a cache's byte total;
        /// otherwise Size is the array length.
        /// </summary>
        public CacheEntry(byte[] data)
        {
            this.LastAccess = DateTime.Now;
            this.Data = data;
            this.Size = 0L;
            if (this.Data != null)
            {
                this.Size = this.Data.Length;
            }
        }
    }
}

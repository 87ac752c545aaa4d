/*
 * Holds a count with a start and end value, all set once by the constructor, plus a nested record
 * of a creation time, a size and a lifetime.
 */
using System;

namespace Caching
{
    internal sealed class ExpiringEntry
    {
        public int Count { get; private set; }
        public long Start { get; private set; }
        public long End { get; private set; }
        
        public ExpiringEntry(int count, long start, long end)   
        {
            Count = count;
            Start = start;
            End = end;
        }

        internal sealed class ExpiryInfo
        {
            internal DateTime Created;
            internal long Size;
            internal TimeSpan Lifetime;
        }
    }
}

/*
 * Pairs a ForeignKey with an index offset. The key reference is fixed after construction, but the
 * offset stays settable so IndexCache can update or shift it.
 */
using KellermanSoftware.WindowsPhoneSerialization;

namespace KellermanSoftware.NinjaWinRTDatabase.Cache
{
    /// <summary>
    /// Represents a foreign key item in memory
    /// </summary>
    internal sealed class ForeignKeyCacheItem
    {
        public ForeignKeyCacheItem(ForeignKey key, long indexOffset)
        {
            Key = key;
            IndexOffset = indexOffset;
        }

        public ForeignKey Key { get; private set; }

        public long IndexOffset { get; set; }

        
    }
}

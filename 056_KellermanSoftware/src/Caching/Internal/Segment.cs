/*
 * Pairs a BlockKind with a start offset and a length, keeps them in a private bounds object and
 * exposes all three through getter-only properties.
 */
namespace Caching.Internal
{
    internal sealed class Segment
    {
        private readonly BlockKind key;

        public BlockKind Key => key;

        public long Start => bounds.Start;

        public long Length => bounds.Length;

        private SegmentData.Bounds bounds = new SegmentData.Bounds();
        public Segment(BlockKind key, long start, long length)
        {
            this.key = key;
            bounds.Start = start;
            bounds.Length = length;
        }
    }
}

namespace Indexing
{
    /// <summary>
    /// One block of the data file: its kind, start and length. RecordIndex keeps blocks by start,
    /// by length and by start plus length (their end).
    /// </summary>
    internal sealed class CharData
    {
        private readonly BlockKind kind;
        private readonly long start;
        private readonly long length;

        public CharData(BlockKind kind, long start, long length)
        {
            this.kind = kind;
            this.start = start;
            this.length = length;
        }

        public BlockKind GetKind()
        {
            return kind;
        }

        public long GetStart()
        {
            return start;
        }

        public long GetOffset()
        {
            return start;
        }

        public long GetLength()
        {
            return length;
        }
    }
}

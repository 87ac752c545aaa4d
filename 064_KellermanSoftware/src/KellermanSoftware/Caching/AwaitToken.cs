/*
 * Pairs a RecordKey owner with a long offset. The private setter means the owner can only be set
 * by the constructor, while any caller can replace the offset through SetOffset.
 */
namespace KellermanSoftware.Caching
{
    internal sealed class AwaitToken
    {
        private RecordKey owner;
        private long offset;
        public AwaitToken(RecordKey owner, long offset)
        {
            SetOwner(owner);
            this.SetOffset(offset);
        }
        public RecordKey GetOwner()
        {
            return this.owner;
        }
        private void SetOwner(RecordKey value)
        {
            this.owner = value;
        }
        public long GetOffset()
        {
            return this.offset;
        }
        /// <summary>
        /// This is the only public mutator, so a token can change its offset but never its owner.
        /// </summary>
        public void SetOffset(long value)
        {
            this.offset = value;
        }
    }
}

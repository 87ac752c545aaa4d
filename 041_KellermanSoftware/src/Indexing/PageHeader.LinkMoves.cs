namespace Indexing
{
    internal sealed partial class PageHeader
    {
        /// <summary>
        /// The parent end of a link moved: its position is the revision.
        /// </summary>
        public void SetParentEndPosition(long position)
        {
            SetRevision(position);
        }

        /// <summary>
        /// The child end of a link moved: its position is the timestamp.
        /// </summary>
        public void SetChildEndPosition(long position)
        {
            SetTimestamp(position);
        }
    }
}

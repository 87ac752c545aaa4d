namespace App.Indexing
{
    /// <summary>
    /// Width, offset and length of an entry
    /// </summary>
    internal sealed class EntryInfo
    {
        #region Private Fields

        /// <summary>
        /// The offset of the entry
        /// </summary>
        private long _offset;

        /// <summary>
        /// Holds the width and the length of the entry
        /// </summary>
        private ConstraintValidator.ColumnLimit _limit = new ConstraintValidator.ColumnLimit();

        #endregion

        #region Constructors

        /// <summary>
        /// Create a new EntryInfo
        /// </summary>
        /// <param name="width"></param>
        /// <param name="offset"></param>
        /// <param name="length"></param>
        public EntryInfo(int width, long offset, long length)
        {
            // The width and length share one ColumnLimit instance created with the field, so the
            // setters fill it rather than replace it.
            SetWidth(width);
            SetOffset(offset);
            SetLength(length);
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the width of the entry
        /// </summary>
        /// <returns></returns>
        public int GetWidth()
        {
            // The width is kept in the limit's maxLength slot.
            return _limit.maxLength;
        }

        /// <summary>
        /// Gets the offset of the entry
        /// </summary>
        /// <returns></returns>
        public long GetOffset()
        {
            return _offset;
        }

        /// <summary>
        /// Gets the length of the entry
        /// </summary>
        /// <returns></returns>
        public long GetLength()
        {
            // The length is kept in the limit's lowerBound slot, so it survives as a long; for
            // example an entry at offset 4096 of length 120 returns 120 here.
            return _limit.lowerBound;
        }

        #endregion

        #region Private Methods

        private void SetWidth(int width)
        {
            _limit.maxLength = width;
        }

        private void SetOffset(long offset)
        {
            _offset = offset;
        }

        private void SetLength(long length)
        {
            // Storing length here ties GetLength to lowerBound; change both together.
            _limit.lowerBound = length;
        }

        #endregion

        #region Nested Types

        /// <summary>
        /// Holds a relationship
        /// </summary>
        internal sealed class RelationHolder
        {
            internal KellermanSoftware.NinjaDatabasePro.Relationship relation;
        }

        /// <summary>
        /// Header values
        /// </summary>
        internal sealed class HeaderFields
        {
            internal int number;
            internal int size;
            internal long position;
            internal long length;
        }

        #endregion
    }
}

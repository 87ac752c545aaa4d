namespace App.Indexing
{
    /// <summary>
    /// Header information for a stored table
    /// </summary>
    internal sealed class FileHeader
    {
        private long _offset;
        private long _length;
        private int _tableId;
        private int _rowCount;
        private long _capacity;
        private long _checkpoint;
        /// <summary>
        /// Table ID, row count, capacity, checkpoint, offset and length are held in their own fields.
        /// </summary>
        private EntryInfo.HeaderFields _fields = new EntryInfo.HeaderFields();

        /// <summary>
        /// The constructor
        /// </summary>
        public FileHeader(int tableId, int rowCount, long offset, long length, long capacity = 0L, long checkpoint = 0L)
        {
            // Table ID, row count, offset and length are fixed once built; capacity and checkpoint
            // default to 0 and can be changed later.
            TableId = tableId;
            RowCount = rowCount;
            Offset = offset;
            Length = length;
            Capacity = capacity;
            Checkpoint = checkpoint;
        }

        /// <summary>
        /// The table ID
        /// </summary>
        public int TableId
        {
            get { return _tableId; }
            private set { _tableId = value; }
        }

        /// <summary>
        /// The number of rows
        /// </summary>
        public int RowCount
        {
            get { return _rowCount; }
            private set { _rowCount = value; }
        }

        /// <summary>
        /// The offset
        /// </summary>
        public long Offset
        {
            get { return _offset; }
            private set { _offset = value; }
        }

        /// <summary>
        /// The length
        /// </summary>
        public long Length
        {
            get { return _length; }
            private set { _length = value; }
        }

        /// <summary>
        /// The capacity
        /// </summary>
        public long Capacity
        {
            // Capacity and Checkpoint have public setters, unlike the other header values.
            get { return _capacity; }
            set { _capacity = value; }
        }

        /// <summary>
        /// The checkpoint
        /// </summary>
        public long Checkpoint
        {
            get { return _checkpoint; }
            set { _checkpoint = value; }
        }
    }
}

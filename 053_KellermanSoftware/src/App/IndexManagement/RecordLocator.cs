namespace App.IndexManagement
{
    /// <summary>
    /// Locates a record by its source block, primary key and index value.
    /// </summary>
    internal sealed class RecordLocator
    {
        /// <summary>
        /// The source block is fixed at construction and cannot change afterwards.
        /// </summary>
        private readonly BlockKind _source;

        /// <summary>
        /// Initializes a new instance of the <see cref="RecordLocator" /> class.
        /// </summary>
        /// <param name="source">The source block.</param>
        /// <param name="primaryKey">The primary key of the record.</param>
        /// <param name="indexValue">The index value of the record.</param>
        public RecordLocator(BlockKind source, long primaryKey, long indexValue)
        {
            _source = source;
            // Left holds the primary key and Right holds the index value; the getters below read
            // them back in that order.
            this._keys.Left = primaryKey;
            this._keys.Right = indexValue;
        }
        /// <summary>
        /// Field initializers run before the constructor body, so _keys already exists when the
        /// constructor assigns to it.
        /// </summary>
        private KellermanSoftware.NinjaDatabasePro.DisableAutoAttribute.LongPair _keys = new KellermanSoftware.NinjaDatabasePro.DisableAutoAttribute.LongPair();

        public BlockKind GetSource()
        {
            return _source;
        }

        public long GetPrimaryKey()
        {
            return _keys.Left;
        }

        public long GetIndexValue()
        {
            return _keys.Right;
        }

        internal sealed class Cursor
        {
            internal int Offset;

            internal Cursor()
            {
            }
        }
    }
}

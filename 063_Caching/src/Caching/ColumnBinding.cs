namespace Caching
{
    internal sealed class ColumnBinding
    {

        private IndexManager2.KeyHolder keyHolder = new IndexManager2.KeyHolder();

        public ColumnBinding(IndexEntry c, long x)
        {
            this.SetColumnInfo(c);
            this.SetOffset(x);
        }

        public IndexEntry ColumnInfo()
        {
            return this.keyHolder.Entry;
        }

        private void SetColumnInfo(IndexEntry c)
        {
            this.keyHolder.Entry = c as IndexEntry;
        }

        public long Offset()
        {
            return this.keyHolder.Key;
        }

        public void SetOffset(long c)
        {
            this.keyHolder.Key = c;
        }
    }
}

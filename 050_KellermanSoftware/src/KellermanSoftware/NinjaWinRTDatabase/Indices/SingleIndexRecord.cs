/*
 * Holds one entry of a single-value index: a primary key, its index value, and a cached copy of
 * the object, which is loaded on first request through the owning index's database reference.
 * Equals and GetHashCode use only the primary key, so two records with the same key are equal even
 * when their index values differ.
 */
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    public sealed class SingleIndexRecord<T, TIndex> where T:class, new()
    {
        T _lazyValue;
        readonly BaseSingleIndex<T, TIndex> _singleIndex;


        /// <summary>
        /// Creates a new instance of SingleIndexRecord
        /// </summary>
        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            _singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }


        public long PrimaryKey { get; set; }

        public TIndex Index { get; set; }

        internal void SetLazyValue(T value)
        {
            _lazyValue = value;
        }

        public async Task<T> GetLazyValueAsync()
        {
            // A null cache triggers a load. If Load returns null, the cache stays null and every
            // later call loads again.
            if (_lazyValue == null)
            {
                _lazyValue = await _singleIndex.DatabaseReference.Load<T>(PrimaryKey).ConfigureAwait(false);
            }

            return _lazyValue;
        }

        public override bool Equals(object obj)
        {
            var record = obj as SingleIndexRecord<T, TIndex>;

            if (record != null)
            {
                return PrimaryKey.Equals(record.PrimaryKey);
            }

            return false;
        }

        public override int GetHashCode()
        {
            return PrimaryKey.GetHashCode();
        }
    }
}

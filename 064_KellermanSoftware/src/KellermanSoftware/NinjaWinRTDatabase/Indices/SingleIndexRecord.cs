using System;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// An index record (still needs to query object to get to full text)
    /// </summary>
    public sealed class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        private T _lazyValue;
        private readonly BaseSingleIndex<T, TIndex> _singleIndex;

        /// <summary>
        /// The index owner is kept so the row can later be loaded through its database reference.
        /// </summary>
        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            _singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }

        /// <summary>
        /// The primary key in the database
        /// </summary>
        public long PrimaryKey { get; set; }

        /// <summary>
        /// The value for the index
        /// </summary>
        public TIndex Index { get; set; }

        /// <summary>
        /// Set the lazy loaded value
        /// </summary>
        /// <param name="val"></param>
        internal void SetLazyValue(T val)
        {
            _lazyValue = val;
        }

        /// <summary>
        /// Get the lazy loaded value
        /// </summary>
        /// <returns></returns>
        public async Task<T> GetLazyValueAsync()
        {
            // A null cached value means not yet loaded, so a row that loads as null is fetched
            // again on every call.
            if (_lazyValue == null)
            {
                // ConfigureAwait(false) lets the load resume off the caller's context, so no UI
                // thread has to be free for it to finish.
                _lazyValue = await _singleIndex.DatabaseReference.LoadAsync<T>(PrimaryKey).ConfigureAwait(false);
            }

            return _lazyValue;
        }

        /// <summary>
        /// The record equals another if the primary keys equal
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality and hashing use only the primary key, so two records for the same row match
            // even when their index values differ.
            var rec = obj as SingleIndexRecord<T, TIndex>;
            if (rec != null)
            {
                return rec.PrimaryKey.Equals(PrimaryKey);
            }

            return false;
        }

        /// <summary>
        /// The hash code for this object
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            return PrimaryKey.GetHashCode();
        }
    }
}

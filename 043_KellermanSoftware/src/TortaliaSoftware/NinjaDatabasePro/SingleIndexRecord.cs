using System;
using System.Linq;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Encapsulates the information in a single index.
    /// </summary>
    /// <typeparam name="T">The type of object being indexed</typeparam>
    /// <typeparam name="TIndex">The type of value that the object is being index by</typeparam>
    /// <remarks>
    /// To retrieve the item use LazyValue which loads the object from the database by its primary key on first access.
    /// </remarks>
    public class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        private readonly BaseSingleIndex<T, TIndex> _singleIndex;

        // Lazy loaded indexed object from the database
        private T _lazyValue;

        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            this._singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }

        /// <summary>
        ///     The value indexed by this class.  Lazy loads the data from the database for this item when the value is requested
        /// </summary>
        /// <remarks>
        /// The setter is internal.
        /// </remarks>
        public T LazyValue
        {
            get
            {
                // Only a non-null result is cached, so if Load returns null for this key, every
                // later read queries the database again.
                if (_lazyValue == null)
                {
                    _lazyValue = _singleIndex.DatabaseReference.Load<T>(PrimaryKey);
                }

                return _lazyValue;
            }
            // Lets index code supply an object it already holds, so the first read skips the
            // database load.
            internal set
            {
                _lazyValue = value;
            }
        }

        /// <summary>
        /// The primary key in the database containing the indexed object.
        /// </summary>
        public long PrimaryKey;

        /// <summary>
        /// The index of this value used to index the object in an index
        /// </summary>
        public TIndex Index;

        public override bool Equals(object obj)
        {
            SingleIndexRecord<T, TIndex> other = obj as SingleIndexRecord<T, TIndex>;
            // Only the primary key decides equality. Two entries with the same key but different
            // Index values count as equal, and the loaded object is never compared.
            return other != null && other.GetHashCode() == PrimaryKey.GetHashCode() && other.PrimaryKey.Equals(PrimaryKey);
        }

        public override int GetHashCode()
        {
            // The hash uses only PrimaryKey, to match Equals. PrimaryKey is a public field, so
            // changing it while the entry sits in a hash-based collection strands the entry under
            // its old hash.
            return PrimaryKey.GetHashCode();
        }
    }
}

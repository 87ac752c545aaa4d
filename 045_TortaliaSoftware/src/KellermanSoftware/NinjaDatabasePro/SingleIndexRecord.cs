/*
 * Pairs a record's primary key with its index value, loading the full record through the index's
 * database reference while the cached value is null. Equality and hashing use only the primary
 * key, so entries with equal keys match even when their index values differ.
 */
using System;
using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    public class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        #region Private Properties


        private T _lazyValue;

        private readonly SingleIndex<T, TIndex> _singleIndex;

        #endregion
        #region Public Properties 

        public long PrimaryKey;
        public TIndex Index;

        /// <summary>
        /// The actual record from the database. Lazy loaded since not all operations require it (counting etc)
        /// </summary>
        public T LazyValue
        {
            get
            {
                // If Load returns null, the cache stays empty and the next read calls Load again.
                if (_lazyValue == null)
                {

                    _lazyValue = _singleIndex.DatabaseReference.Load<T>(PrimaryKey);

                }
                return _lazyValue;
            }
            // Lets library code supply a record it already holds, so the getter never calls Load.
            internal set { _lazyValue = value; }
        }
        #endregion
        #region Constructors

        public SingleIndexRecord(SingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            _singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;

        }

        #endregion

        #region Public Methods

        public override bool Equals(object obj)
        {

            // The hash comparison rejects most non-matches cheaply, and the key equality check
            // then confirms the match.
            return obj is SingleIndexRecord<T, TIndex> && obj.GetHashCode() == PrimaryKey.GetHashCode() && ((SingleIndexRecord<T, TIndex>)obj).PrimaryKey.Equals(PrimaryKey);

        }

        public override int GetHashCode()
        {

            return PrimaryKey.GetHashCode();
        }

        #endregion

    }
}

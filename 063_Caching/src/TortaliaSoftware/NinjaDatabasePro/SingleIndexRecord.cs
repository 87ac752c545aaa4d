/*
 * Pairs a primary key with an index value and loads the full object from the owning index's
 * database only when LazyValue is first read.
 */
using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    public class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        private readonly BaseSingleIndex<T, TIndex> _baseSingleIndex;

        private T _lazyValue;

        public long PrimaryKey;

        public TIndex Index;

        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            _baseSingleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }

        public T LazyValue
        {
            get
            {
                // A null load result is not remembered, so the next read loads again.
                if (_lazyValue == null)
                    _lazyValue = _baseSingleIndex.DatabaseReference.Load<T>(PrimaryKey);

                return _lazyValue;
            }
            internal set { _lazyValue = value; }
        }

        public override bool Equals(object obj)
        {
            // Equality and hash depend on PrimaryKey alone; Index is ignored.
            return obj.GetHashCode() == PrimaryKey.GetHashCode() && ((SingleIndexRecord<T, TIndex>)obj).PrimaryKey.Equals(PrimaryKey);
        }

        public override int GetHashCode()
        {
            return PrimaryKey.GetHashCode();
        }
    }
}

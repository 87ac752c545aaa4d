/*
 * Pairs a record's primary key with its index value and loads the full object from the owning
 * index's database only on first read, caching it afterward. Equality and hashing use only the
 * primary key, so records sharing a key but holding different index values count as equal.
 */
using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A single 1 x 1 record
    /// </summary>
    /// <typeparam name="T">The class type that contains the index</typeparam>
    /// <typeparam name="TIndex">The data type of the index</typeparam>
    public class SingleIndexRecord<T, TIndex> where T:class, new()
    {
        private readonly BaseSingleIndex<T, TIndex> _singleIndex;
        private T _lazyValue;
        
        public long PrimaryKey;
        public TIndex Index;

        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            _singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }

        public T LazyValue
        {
            get
            {
                // Null marks "not loaded", so if Load returns null, every later read calls Load
                // again.
                if (_lazyValue == null)
                {
                    _lazyValue = _singleIndex.DatabaseReference.Load<T>(PrimaryKey);
                }

                return _lazyValue;
            }  
            // Code in the same assembly can fill the cache directly, so the first read skips Load.
            internal set { _lazyValue = value; }
        }

        public override bool Equals(Object obj)
        {
            return obj is SingleIndexRecord<T, TIndex> && obj.GetHashCode() == PrimaryKey.GetHashCode() && ((SingleIndexRecord<T, TIndex>) obj).PrimaryKey.Equals(PrimaryKey);
        }

        public override int GetHashCode()
        {
            return PrimaryKey.GetHashCode();
        }
    }
}

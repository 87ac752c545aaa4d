using System;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A single record in the single index datatype
    /// </summary>
    /// <typeparam name="T">Beginning database type</typeparam>
    /// <typeparam name="TIndex">SingleIndex type</typeparam>
    public class SingleIndexRecord<T, TIndex>
        where T : class, new()
    {
        //for equality and comparison this is the single index being used
        private readonly BaseSingleIndex<T, TIndex> _singleIndex;

        //actual value of the record
        private T _lazyValue;
        /// <summary>
        /// Lazy load the value
        /// </summary>
        public T LazyValue
        {
            get
            {
                // A null field means not yet loaded, so a record whose stored value loads as null
                // is fetched again on every read.
                if (_lazyValue == null)
                    _lazyValue =  _singleIndex.DatabaseReference.Load<T>(PrimaryKey);

                return _lazyValue;
            }
            // Setting the value skips the database load, so the record holds whatever was assigned
            // rather than what is stored under PrimaryKey.
            internal set
            {
                _lazyValue = value;
            }
        }        

        /// <summary>
        /// Primarky key of the record
        /// </summary>
        public long PrimaryKey;

        /// <summary>
        /// The value of the index in the single index
        /// </summary>
        public TIndex Index;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="singleIndex">Single index that created this</param>
        /// <param name="primaryKey">Primary key of the record</param>
        /// <param name="index">Value of the index of the single index</param>
        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            // The index is kept so that a later lazy load can reach its DatabaseReference; the
            // load needs this and PrimaryKey.
            _singleIndex = singleIndex;
            PrimaryKey = primaryKey;
            Index = index;
        }

        /// <summary>
        /// Equals only checks the primary key
        /// </summary>
        /// <param name="obj">This to compare against</param>
        /// <returns>True if equal</returns>
        public override bool Equals(Object obj)
        {
            // Records match on PrimaryKey alone, so two records with different Index values but
            // the same key are equal. The hash test is a cheap filter before the full key
            // comparison.
            return obj is SingleIndexRecord<T, TIndex> && obj.GetHashCode() == PrimaryKey.GetHashCode() && ((SingleIndexRecord<T, TIndex>)obj).PrimaryKey.Equals(PrimaryKey);
        }
        /// <summary>
        /// Hashcode is only the hashcode of the primary key
        /// </summary>
        /// <returns>Int32 value</returns>
        public override int GetHashCode()
        {
            // Must stay consistent with Equals: records equal by PrimaryKey must give the same
            // hash.
            return PrimaryKey.GetHashCode();
        }
    }
}

/*
 * Pairs a record's primary key with its index value. The record itself is loaded from the owning
 * index's database only when LazyValue is first read, and is kept after that. Equality and hashing
 * use only the primary key.
 */
using System;

#pragma warning disable 1591
#pragma warning disable 0219
namespace KellermanSoftware.NinjaDatabasePro
{
    public class SingleIndexRecord<T, TIndex> where T : class, new()
    {
        public SingleIndexRecord(BaseSingleIndex<T, TIndex> singleIndex, long primaryKey, TIndex index)
        {
            this.m_singleIndex = singleIndex;
            this.PrimaryKey = primaryKey;
            this.Index = index;
        }

        private T m_value;
        readonly BaseSingleIndex<T, TIndex> m_singleIndex;
        public long PrimaryKey;
        public TIndex Index;
        public T LazyValue
        {
            get
            {
                //Go to the database
                if ((this.m_value == null))
                {
                    m_value = this.m_singleIndex.DatabaseReference.Load<T>(this.PrimaryKey);
                }
                return m_value;
            }
            internal set
            {
                m_value = value;
            }
        }
        public override bool Equals(object obj)
        {
            // Two records with the same primary key but different index values count as equal.
            return (obj is SingleIndexRecord<T, TIndex>
                    && obj.GetHashCode() == this.PrimaryKey.GetHashCode()
                    && ((SingleIndexRecord<T, TIndex>)obj).PrimaryKey.Equals(this.PrimaryKey));
        }
        public override int GetHashCode()
        {
            return PrimaryKey.GetHashCode();
        }
    }

}

using System;
namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A composite index record
    /// </summary>
    public class CompositeIndexRecord<T> where T : class ,new()
    {
        /// <summary>
        /// The dynamically loaded value
        /// </summary>
        private T lazyValue;
        /// <summary>
        /// The primary key
        /// </summary>
        public Int64 PrimaryKey;
        /// <summary>
        /// The index value
        /// </summary>
        private string index;
        /// <summary>
        /// A reference to the owing index
        /// </summary>
        private readonly BaseCompositeIndex<T> reference;
        /// <summary>
        /// The index values
        /// </summary>
        private object[] indexValues;

        /// <summary>
        /// Gets the index value.
        /// </summary>
        /// <returns>The index.</returns>
        internal string GetIndexValue()
        {
            // Returns the serialized form used as the key in UniqueItems and for sorting.
            return index;
        }

        /// <summary>
        /// Sets the index value.
        /// </summary>
        /// <param name="value">The index.</param>
        internal void SetIndexValue(string value)
        {
            index = value;
            // Drops the cached deserialized values so that Indexes reflects the new string.
            indexValues = null;
        }

        /// <summary>
        /// Gets the indexes.
        /// </summary>
        /// <value>The indexes.</value>
        public object[] Indexes
        {
            get
            {
                // Deserializes on first access and caches the result until SetIndexValue is called
                // again.
                return indexValues ?? (indexValues = ObjectArrayStringSerializer.Deserialize(GetIndexValue()).ToArray());
            }
        }

        /// <summary>
        /// CompositeIndexRecord constructor
        /// </summary>
        /// <param name="compositeIndex">A reference to the instance owning this index record</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="index">The literal index value</param>
        public CompositeIndexRecord(BaseCompositeIndex<T> compositeIndex, Int64 primaryKey, string index)
        {
            reference = compositeIndex;
            PrimaryKey = primaryKey;
            // Goes through SetIndexValue so the cached values start empty.
            SetIndexValue(index);
        }

        /// <summary>
        /// Gets or sets the lazy loaded value
        /// </summary>
        /// <value>The lazy loaded value</value>
        public T LazyValue
        {
            get
            {
                // Loads from the owning index's database on first access. If the load returns
                // null, every access tries again.
                if (lazyValue == null)
                {
                    lazyValue = reference.DatabaseReference.Load<T>(PrimaryKey);
                }

                return lazyValue;
            }
            // Internal setter so the index can clear the cache; a null value forces a reload.
            internal set { lazyValue = value; }
        }

        /// <summary>
        /// Determines whether the specified <see cref="System.Object"/> is equal to this instance.
        /// </summary>
        /// <param name="obj">The <see cref="System.Object"/> to compare with this instance.</param>
        /// <returns>
        /// 	<c>true</c> if the specified <see cref="System.Object"/> is equal to this instance; otherwise, <c>false</c>.
        /// </returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on the primary key; two records with different index values
            // but the same key compare equal.
            return (obj is CompositeIndexRecord<T>
                    && obj.GetHashCode().Equals(PrimaryKey.GetHashCode())
                    && ((CompositeIndexRecord<T>)obj).PrimaryKey.Equals(PrimaryKey));
        }

        /// <summary>
        /// Returns an semi-unique number of this instance.  
        /// </summary>
        /// <returns>
        /// An integer that represents the value of the PrimaryKey
        /// </returns>
        public override int GetHashCode()
        {
            // Consistent with Equals, since both use only PrimaryKey.
            return PrimaryKey.GetHashCode();
        }
    }
}

using System.Linq;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// Represents a record in the composite index
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class CompositeIndexRecord<T> where T: class, new()
    {
        //Instance of class of type T
        private T _value;

        //Reference back to the index
        private readonly BaseCompositeIndex<T> _index;

        //Array of object values that make up the index
        private object[] _indices;

        //Serialized values that make up the index
        private string _indexKey;

        //Primary Key of the record
        private long _primaryKey;

        /// <summary>
        /// Zero based array of indices (values) that make up a composite primary or unique key
        /// </summary>
        public object[] Indices
        {
            get
            {
                if (_indices == null)
                {
                    // Decoded only on first read and cached; SetIndexKey clears the cache so the
                    // next read decodes the new key.
                    _indices = ObjectArrayStringSerializer.Deserialize(GetIndexKey()).ToArray();
                }

                return _indices;
            }
        }

        /// <summary>
        /// Primary Key of the record that creates this index
        /// </summary>
        public long PrimaryKey
        {
            get { return _primaryKey; }
            set { _primaryKey = value; }
        }

        /// <summary>
        /// Constructor for CompositeIndexRecord
        /// </summary>
        /// <param name="compositeIndex">Index holding the composite index record</param>
        /// <param name="primaryKey">Primary Key of the record</param>
        /// <param name="index">Serializes values that make up the index</param>
        public CompositeIndexRecord(BaseCompositeIndex<T> compositeIndex, long primaryKey, string index)
        {
            _index = compositeIndex;
            PrimaryKey = primaryKey;
            SetIndexKey(index);
        }

        /// <summary>
        /// Gets the instance of the type
        /// </summary>
        /// <returns>Task</returns>
        public async Task<T> GetLazyValueAsync()
        {
            // A null result from the database is not cached, so each call retries the lookup.
            if (_value == null)
            {
                // ConfigureAwait(false) lets the continuation run off the caller's context.
                _value = await _index.DatabaseReference.GetAsync<T>(PrimaryKey).ConfigureAwait(false);
            }

            return _value;
        }

        internal string GetIndexKey() => _indexKey;

        /// <summary>
        /// Clearing the decoded values here keeps Indices consistent with the serialized key.
        /// </summary>
        internal void SetIndexKey(string value) { _indexKey = value; _indices = null; }
        internal void SetLazyValue(T t)
        {
            // Lets a caller that already holds the object skip the database lookup.
            _value = t;
        }

        /// <summary>
        /// Overrides equals checks primary key for equality
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality uses only the primary key, so two entries with different index keys but the
            // same primary key are equal. A non-null object of another type throws
            // InvalidCastException from the cast.
            return obj != null && (PrimaryKey.Equals(((CompositeIndexRecord<T>) obj).PrimaryKey));
        }

        /// <summary>
        /// Overrides GetHashCode
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept in step with Equals: hashing the primary key alone lets hash-based collections
            // treat entries with the same primary key as one.
            return PrimaryKey.GetHashCode();
        }

    }
}

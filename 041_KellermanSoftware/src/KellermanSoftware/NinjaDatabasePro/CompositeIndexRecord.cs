using System.Linq;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Represents an item in a composite index
    /// </summary>
    public class CompositeIndexRecord<T> where T : class, new()
    {
        private T _LazyValue;
        private readonly BaseCompositeIndex<T> _BtreeIndex;
        private object[] _ObjectArray;
        private string _IndexString;
        public long PrimaryKey;

        internal string GetIndexText()
        {
            return _IndexString;
        }

        internal void SetIndexText(string value)
        {
            _IndexString = value;
            // Clears the cached parsed array so the next read of Indexes reparses the new text
            // instead of returning stale values.
            _ObjectArray = null;
        }

        /// <summary>
        /// Converts a string index value to a object array.  Its lazy and only does the conversion once.
        /// </summary>
        public object[] Indexes
        {
            get
            {
                // Reads the cache once into a local, so a concurrent SetIndexText that nulls the
                // field cannot make this getter return null.
                var resultArray = _ObjectArray;
                if (resultArray != null) return resultArray;

                resultArray = ObjectArrayStringSerializer.Deserialize(GetIndexText()).ToArray();

                _ObjectArray = resultArray;
                return resultArray;
            }
        }

        /// <summary>
        /// Constructor used internally
        /// </summary>
        /// <param name="compositeIndex"></param>
        /// <param name="primaryKey"></param>
        /// <param name="index"></param>
        public CompositeIndexRecord(BaseCompositeIndex<T> compositeIndex, long primaryKey, string index)
        {
            _BtreeIndex = compositeIndex;
            PrimaryKey = primaryKey;
            SetIndexText(index);
        }

        /// <summary>
        /// Loads the item from the primary key in the database.  Used internally
        /// </summary>
        public T LazyValue
        {
            get
            {
                // A null result from Load is not cached, so every later read queries the database
                // again.
                if (_LazyValue == null)
                {
                    // The object is loaded by primary key through the owning index's database only
                    // on first access and reused afterwards.
                    _LazyValue = _BtreeIndex.DatabaseReference.Load<T>(PrimaryKey);
                }

                return _LazyValue;
            }
            internal set
            {
                _LazyValue = value;
            }
        }

        /// <summary>
        /// Quickly compares two composite index records
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override bool Equals(object obj)
        {
            // Equality depends only on PrimaryKey, so two records with different index text but
            // the same key compare equal; the hash check is a quick reject before the full
            // comparison.
            return obj is CompositeIndexRecord<T>
                   && obj.GetHashCode() == PrimaryKey.GetHashCode()
                   && ((CompositeIndexRecord<T>)obj).PrimaryKey.Equals(PrimaryKey);
        }

        /// <summary>
        /// Hash code based on the primary key.  Should be unique in the index.
        /// </summary>
        /// <returns></returns>
        public override int GetHashCode()
        {
            // Kept consistent with Equals: records equal by PrimaryKey always share a hash code.
            return PrimaryKey.GetHashCode();
        }
    }
}

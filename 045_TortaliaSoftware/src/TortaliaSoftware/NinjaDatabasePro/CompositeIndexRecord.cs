using System;

namespace TortaliaSoftware.NinjaDatabasePro {
    /// <summary>
    /// Identifies the row detail requested and the hash code used to find it
    /// </summary>
    public class CompositeIndexRecord<T> where T : class, new() {
        private T lazyValue;
        private readonly CompositeIndex<T> compositeIndex;
        private object[] indexes;
        private string _encodedIndexes;
        public long PrimaryKey;

        /// <summary>
        /// The encoded indexes used to look up PrimaryKey
        /// </summary>
        public object[] Indexes {
            get {
                if (indexes == null)  {
                    // Decoded once on first read and cached; SetIndexText clears the cache so the
                    // next read decodes the new text.
                    indexes = ObjectArrayStringSerializer.Deserialize(GetIndexText()).ToArray();
                }

                return indexes;
            }
        }

        /// <summary>
        /// The encoded indexes used to look up PrimaryKey
        /// </summary>
        internal string GetIndexText() {
            return _encodedIndexes;
        }

        /// <summary>
        /// The encoded indexes used to look up PrimaryKey
        /// </summary>
        internal void SetIndexText(string value) {
            _encodedIndexes = value;
            // Clearing the decoded array keeps Indexes consistent with the encoded text just set.
            indexes = null;
        }

        
        /// <summary>
        /// Creates a new composite index record
        /// </summary>
        /// <param name="compositeIndex">The composite index reference</param>
        /// <param name="primaryKey">The primary key of the original object</param>
        /// <param name="index">The encoded indexes</param>
        public CompositeIndexRecord(CompositeIndex<T> compositeIndex, long primaryKey, string index) {
            this.compositeIndex = compositeIndex;
            this.PrimaryKey = primaryKey;
            SetIndexText(index);
        }

        /// <summary>
        /// Retrieves the matching object from the database
        /// </summary>
        public T LazyValue {
            get {
                // A null result from Load is not cached, so each read tries the database again
                // until an object is found.
                if (lazyValue == null) {
                    // Loads through the owning index's database on first access only; the index
                    // must still have a database reference.
                    lazyValue = compositeIndex.DatabaseReference.Load<T>(this.PrimaryKey);
                }

                return lazyValue;
            }
            internal set {
                lazyValue = value;
            }
        }

        /// <summary>
        /// Overridden equals
        /// </summary>
        /// <param name="obj">Object to compare</param>
        /// <returns>True if the object is the same</returns>
        public override bool Equals(object obj) {
            // Records are equal when their primary keys match, whatever their index text or loaded
            // value.
            return (obj is CompositeIndexRecord<T> && obj.GetHashCode() == PrimaryKey.GetHashCode() && ((CompositeIndexRecord<T>)obj).PrimaryKey == PrimaryKey);
        }

        /// <summary>
        /// The hashcode is the primary key as a long
        /// </summary>
        /// <returns>The primary key</returns>
        public override int GetHashCode() {
            // Two different long keys can share a hash code, so Equals also compares PrimaryKey
            // itself.
            return PrimaryKey.GetHashCode();
        }
    }
}

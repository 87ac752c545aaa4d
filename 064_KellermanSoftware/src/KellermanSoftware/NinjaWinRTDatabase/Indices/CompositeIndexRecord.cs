using System;
using System.Linq;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System.Threading.Tasks;

namespace KellermanSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    /// A single entry in a composite index
    /// </summary>
    /// <typeparam name="T">The type it represents</typeparam>
    public class CompositeIndexRecord<T> where T : class, new()
    {
        private T _lazyLoadedValue;
       
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="compositeIndex">The parent that we belong to</param>
        /// <param name="primaryKey">The primary key</param>
        /// <param name="index">The indices to load</param>
        public CompositeIndexRecord(BaseCompositeIndex<T> compositeIndex, long primaryKey, string index)
        {
            _compositeIndex = compositeIndex;
            PrimaryKey = primaryKey;
            // The text goes through SetIndexString so the record starts with no decoded values.
            SetIndexString(index);
        }

       

        private readonly BaseCompositeIndex<T> _compositeIndex;

      

        private object[] _indices;
        private string _indicesStringValue;
       

        /// <summary>
        /// Primary key
        /// </summary>
        public long PrimaryKey { get; set; }


        /// <summary>
        /// When we need the values in the indices we use this to save on memory
        /// </summary>
        public object[] Indices
        {
            get
            {
                // Null means the text has not been decoded yet, so each string is decoded at most
                // once until it is replaced.
                if (_indices == null)
                    _indices = ObjectArrayStringSerializer.Deserialize(GetIndexString()).ToArray();

                return _indices;
            }
        }


        internal string GetIndexString()
        {
            return _indicesStringValue;
        }

        internal void SetIndexString(string value)
        {
            _indicesStringValue = value;
            // Clearing the decoded array makes the next read of Indices decode the new text, so
            // the cached values never lag behind the stored string.
            _indices = null;
        }

        internal void SetLoadedValue(T value)
        {
            _lazyLoadedValue = value;
        }

        /// <summary>
        /// Lazy loads the value based on the primary key
        /// </summary>
        /// <returns></returns>
        public async Task<T> GetLazyValueAsync()
        {
            // Null means not loaded. If the database returns null, the load is tried again on
            // every call.
            if (_lazyLoadedValue == null)
                _lazyLoadedValue = await _compositeIndex.DatabaseReference.LoadAsync<T>(PrimaryKey).ConfigureAwait(false);

            return _lazyLoadedValue;
        }

        /// <summary>
        /// Equals operator
        /// </summary>
        /// <param name="obj">Another object</param>
        /// <returns>True if the primary key matches</returns>
        public override bool Equals(object obj)
        {
            // The hash comparison rejects most objects cheaply. Only an object whose hash equals
            // this key's hash reaches the type check.
            if (obj != null && obj.GetHashCode() == PrimaryKey.GetHashCode())
            {
                var other = obj as CompositeIndexRecord<T>;
                return other != null && other.PrimaryKey.Equals(PrimaryKey);
            }

            return false;
        }

        /// <summary>
        /// GetHashCode operator
        /// </summary>
        /// <returns>The hash code of the primary key</returns>
        public override int GetHashCode()
        {
            // The hash depends only on PrimaryKey, matching Equals. A record must not have its
            // PrimaryKey changed while it sits in a hashed collection.
            return PrimaryKey.GetHashCode();
        }
    }
}

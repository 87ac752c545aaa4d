#region


#endregion

namespace KellermanSoftware.Caching
{
    /// <summary>
    ///     A cached object together with its cache information
    /// </summary>
    internal sealed class CacheParms<T>
    {
        #region Data Members

        /// <summary>
        /// Metadata for this entry; kept apart from the value it describes.
        /// </summary>
        public CacheInfo Info;
        /// <summary>
        /// Stored value of type T.
        /// </summary>
        public T ObjectValue;

        #endregion
    }
}

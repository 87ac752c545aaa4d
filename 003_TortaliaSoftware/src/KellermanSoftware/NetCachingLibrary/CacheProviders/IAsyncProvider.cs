using System.Runtime.Caching;

namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Provides asynchronous support
    /// </summary>
    public interface IAsyncProvider
    {
        /// <summary>
        /// The name of the async thread
        /// </summary>
        string ThreadName { get; set; }

        /// <summary>
        /// Lets the async processor see that its provider has been disposed.
        /// </summary>
        bool IsDisposed { get; }


        /// <summary>
        /// If you don't need to know if an async method actually completed successfully you 
        /// could use asynchronous save/delete to make your cache super fast. This means
        /// your Cache.Delete and Cache.Set methods will return immediately
        /// but the data updates will be queued and happen one at a time in another thread.
        /// </summary>
        bool IsAsyncSetAndRemove { get; set; }
    

        /// <summary>
        /// True if an async delete or save is in process
        /// </summary>
        bool IsBusy { get; set; }



        /// <summary>
        /// Delete an item from the cache
        /// </summary>
        void Delete(string key, string regionName);

        /// <summary>
        /// Save item to cache with the given policy
        /// </summary>
        void Save<T>(string key, T value, CacheItemPolicy policy, string regionName = BaseCacheProvider.DEFAULT_REGION);

        /// <summary>
        /// Wait for writes to complete with a max wait seconds
        /// </summary>
        void Flush(int seconds);
    }
}

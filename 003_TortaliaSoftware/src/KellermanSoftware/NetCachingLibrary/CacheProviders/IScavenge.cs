namespace KellermanSoftware.NetCachingLibrary.CacheProviders
{
    /// <summary>
    /// Add scavenging capability to a provider
    /// </summary>
    public interface IScavenge
    {
        /// <summary>
        /// How many milliseconds (must be greater than zero) do we wait before cleaning up/scavenging the cache
        /// </summary>
        int ScavengingIntervalMilliseconds { get; set; }

        /// <summary>
        /// Cleanup the cache
        /// </summary>
        void Scavenge();

        /// <summary>
        /// Indicates a scavenge is in process
        /// </summary>
        bool IsBusy { get; }
    }
}

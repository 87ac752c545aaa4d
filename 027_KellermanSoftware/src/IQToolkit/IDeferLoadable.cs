namespace IQToolkit
{
    /// <summary>
    /// A common interface to all known deferred loaded objects (like IEntitySet and IEntityRef)
    /// </summary>
    public interface IDeferLoadable
    {
        /// <summary>
        /// Returns true if the value has been loaded
        /// </summary>
        bool IsLoaded { get; }

        /// <summary>
        /// Explicitly load the value.
        /// </summary>
        /// <returns></returns>
        void Load();
    }
}

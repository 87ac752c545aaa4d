namespace TortaliaSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    ///     How a file is opened
    /// </summary>
    public enum FileMode
    {
        /// <summary>
        /// Create makes a new file, Open needs an existing file, OpenOrCreate accepts either.
        /// </summary>
        Create = 0,
        Open = 1,
        OpenOrCreate = 2
    }
}

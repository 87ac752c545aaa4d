namespace TortaliaSoftware.NinjaWinRTDatabase.Indices
{
    /// <summary>
    ///     Whether index values must be unique
    /// </summary>
    public enum IndexStyle
    {
        /// <summary>
        /// Unique allows one primary key per value, NonUnique allows several.
        /// </summary>
        Unique = 0,
        NonUnique = 1
    }
}

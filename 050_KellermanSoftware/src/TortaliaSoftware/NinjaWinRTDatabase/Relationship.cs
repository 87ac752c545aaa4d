namespace TortaliaSoftware.NinjaWinRTDatabase
{
    /// <summary>
    ///     The side of a relationship
    /// </summary>
    public enum Relationship
    {
        /// <summary>
        /// Marks which side of a relationship a member is on.
        /// </summary>
        Parent = 0,
        Child = 1
    }
}

namespace KellermanSoftware.NameParser
{
    /// <summary>
    /// Describes the first and last names orders
    /// </summary>
    public enum NameOrder
    {
        /// <summary>
        /// First name is first
        /// </summary>
        FirstLast,
        /// <summary>
        /// Last name is first
        /// </summary>
        LastFirst,
        /// <summary>
        /// User value to auto detect the name order
        /// </summary>
        AutoDetect,
    }
}

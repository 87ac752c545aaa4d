namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Enum to indicate if another object of type T is related as the parent or child of T
    /// </summary>
    public enum Relationship
    {
        /// <summary>
        /// Indicates that T is the parent of an object of type T2
        /// </summary>
        Parent,
        /// <summary>
        /// Indicates that T is the child of an object of type T2
        /// </summary>
        Child,
    }
}

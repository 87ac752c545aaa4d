namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// The property is part of a parent or child object
    /// </summary>
    public enum Relationship
    {
        /// <summary>
        /// This property is part of a parent on another object
        /// </summary>
        Parent,

        /// <summary>
        /// This property is part of a child on another object
        /// </summary>
        Child
    }
}

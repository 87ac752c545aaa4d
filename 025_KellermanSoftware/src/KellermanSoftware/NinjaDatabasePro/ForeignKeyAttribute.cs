namespace KellermanSoftware.NinjaDatabasePro
{
    using System;

    using KellermanSoftware.NinjaDatabasePro;

    /// <summary>
    /// Indicates a lazy loaded property that will automatically load a child or parent property
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ForeignKeyAttribute : Attribute
    {
        /// <summary>
        /// Set only by the constructor and exposed read-only, so the relationship is fixed once the
        /// attribute is built.
        /// </summary>
        private Relationship _relationship;

        /// <summary>
        /// Initializes a new instance of the KellermanSoftware.NinjaDatabasePro.ForeignKeyAttribute class.
        /// </summary>
        /// <param name="relationship">Is this a child or parent property</param>
        public ForeignKeyAttribute(Relationship relationship)
        {
            // Relationship is an enum, so any value is accepted here, including numeric casts
            // outside Parent and Child.
            _relationship = relationship;
        }

        /// <summary>
        /// Is this a parent or child relationship
        /// </summary>
        public Relationship Relationship
        {
            get { return _relationship; }
        }
    }
}

using System;

namespace TortaliaSoftware.NinjaDatabasePro
{
    /// <summary>
    /// A pointer to another object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]    
    public sealed class ForeignKeyAttribute : Attribute
    {
        /// <summary>
        /// Attribute arguments are fixed when the attribute is applied.
        /// </summary>
        public ForeignKeyAttribute(Relationship relationship)
        {
            // The private setter leaves this constructor as the only place the relationship is
            // set.
            Relationship = relationship;
        }

        /// <summary>
        /// Gets the relationship
        /// </summary>
        public Relationship Relationship { get; private set; }
    }
}

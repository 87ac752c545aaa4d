using System;
using System.Collections.Generic;

namespace KellermanSoftware.NinjaWinRTDatabase.Attributes
{
    /// <summary>
    /// Set the database foreign key column for this property.
    /// </summary>
    /// <remarks>
    /// Example 1 to 1 setting the foreign key to ItemKey on the Event table.
    /// 
    /// public class Event
    /// {
    ///     [ForeignKey(Relationship.Item)]
    ///     public Guid ItemKey { get; set; }
    /// }
    /// 
    /// Example many to 1 setting the foreign key to ContactId on the Photo table.
    /// 
    /// public class Contact
    /// {
    ///     public int Id {get; set;}
    ///    
    ///     [ForeignKey(Relationship.Contact)]
    ///     public List{Photo} Photos { get;set;}
    /// }
    /// </remarks>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ForeignKeyAttribute : Attribute
    {
        /// <summary>
        /// Type of relationship
        /// </summary>
        public Relationship Relationship
        {
            get { return m_relationship; }
        }

        /// <summary>
        /// Readonly keeps the value set by the constructor for the attribute's lifetime.
        /// </summary>
        private readonly Relationship m_relationship;

        /// <summary>
        /// Attribute for setting the foreign key for lists
        /// </summary>
        /// <param name="relationship">Type of relationship</param>
        public ForeignKeyAttribute(Relationship relationship)
        {
            // The relationship is fixed at construction and only readable afterwards, so one
            // attribute instance always describes a single link; a property needing a different
            // relationship must carry its own attribute rather than change this one.
            m_relationship = relationship;
        }
    }
}

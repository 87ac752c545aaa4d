/*
 * Marks a property or field that holds a nested object, storing the Relationship passed to the
 * constructor and returning it unchanged through a read-only property.
 */
namespace TortaliaSoftware.NinjaWinRTDatabase.Attributes
{
    using System;

    /// <summary>
    /// Specify the relationship of a nested object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ForeignKeyAttribute : Attribute
    {

        #region Private fields
        /// <summary>
        /// Readonly, so the relationship cannot change after the attribute is constructed.
        /// </summary>
        private readonly Relationship relationship;
        #endregion

        #region Constructor
        public ForeignKeyAttribute(Relationship relationship)
        {
            this.relationship = relationship;
        }

        #endregion
        #region Public properties
        /// <summary>
        /// The relationship
        /// </summary>
        public Relationship Relationship
        {
            get
            {
                return this.relationship;
            }
        }
        #endregion
    }
}

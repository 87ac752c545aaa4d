/*
 * Marks a property or field with a Relationship that is set once in the constructor and exposed
 * read-only. SchemaDocumenter renders that public property inside the attribute's parentheses.
 */
namespace TortaliaSoftware.NinjaDatabasePro
{
    using System;

    [AttributeUsage((AttributeTargets.Property | AttributeTargets.Field))]
    public sealed class ForeignKeyAttribute : Attribute
    {
        private Relationship relationship;

        public ForeignKeyAttribute(Relationship relationship)
        {
            this.relationship = relationship;
        }

        public Relationship Relationship
        {
            get
            {
                return this.relationship;
            }
        }
    }
}

/*
 * Tags a field or property with a Relationship value, set once through the constructor and only
 * readable afterward.
 */
using KellermanSoftware.NinjaDatabasePro.Constraint;

namespace KellermanSoftware.NinjaDatabasePro {
    using System;

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public sealed class ForeignKeyAttribute : Attribute {
        public ForeignKeyAttribute(Relationship relationship) {
            this.Relationship = relationship;
        }

        public Relationship Relationship {
            get;
            private set;
        }
    }
}

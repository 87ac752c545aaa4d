/*
 * Describes a stored table, meaning its entity type, its fields and its index names, by passing
 * every property through to one ValidationState object, so the Table holds no data of its own.
 */
using System;
using System.Collections.Generic;

#pragma warning disable 1591
#pragma warning disable 0219

namespace KellermanSoftware.NinjaDatabasePro
{
    public class Table
    {
        public System.Type TableType
        {
            get { return this.m_wrapper.EntityType; }
            set { this.m_wrapper.EntityType = value; }
        }
        public System.Collections.Generic.List<global::KellermanSoftware.NinjaDatabasePro.Field> Fields
        {
            get { return m_wrapper.Fields; }
            set { this.m_wrapper.Fields = value; }
        }
        public System.Collections.Generic.List<string> Indexes
        {
            // The index names live in the wrapper's Names, and the setter hands the given list
            // straight to the wrapper.
            get { return m_wrapper.Names; }
            set { this.m_wrapper.Names = value; }
        }

        private global::Caching.Internal.EntityValidator.ValidationState m_wrapper = new global::Caching.Internal.EntityValidator.ValidationState();

        public Table()
        {
        }
    }

}

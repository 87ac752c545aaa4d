/*
 * Declares a data-free attribute for properties and fields, and nests plain holder classes whose
 * internal fields the assembly reads and writes directly, such as the value-and-type pair behind
 * TypedValue.
 */
using System;
using System.IO.IsolatedStorage;

namespace KellermanSoftware.Serialization
{
    /// <summary>
    /// Only properties and fields may carry this attribute; its constructor stores nothing.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class IgnoreColumnAttribute : Attribute
    {
        /// <summary>
        /// Creates a new instance of the IgnoreColumAttribute class 
        /// </summary>
        public IgnoreColumnAttribute()
        {

        }

        /// <summary>
        /// Pairs an isolated storage file with an unsigned size; until assigned these are null and
        /// zero.
        /// </summary>
        internal sealed class StorageHandle
        {
            internal IsolatedStorageFile Storage;
            internal uint Size;

            internal StorageHandle()
            {
            }
        }

        internal sealed class TypedValueData
        {
            internal Object Value;
            internal Type ValueType;

            internal TypedValueData()
            {
            }
        }

        internal sealed class Position
        {
            internal int Index;

            internal Position()
            {
            }
        }
    }
}

/*
 * Defines a property-only marker attribute that carries no data and is applied at most once per
 * property, plus two nested internal helper types that the attribute itself never uses.
 */
using System;
using System.IO.IsolatedStorage;
using System.Runtime.InteropServices;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Tags a property to not be auto created
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = false, Inherited = true)]
    public sealed class DisableAutoAttribute : Attribute
    {
        
        #region "Construction"

        /// <summary>
        /// Constructor
        /// </summary>
        public DisableAutoAttribute()
        {
        }
        #endregion

        /// <summary>
        /// Groups an isolated storage file with a stream; both fields stay null until a caller
        /// assigns them.
        /// </summary>
        internal sealed class StorageHandles
        {
            internal IsolatedStorageFile StorageFile;
            internal IsolatedStorageFileStream StorageStream;

            internal StorageHandles()
            {
            }
        }

        /// <summary>
        /// Auto layout lets the runtime reorder fields, so this pair cannot be marshaled to
        /// unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct LongPair
        {
            internal long Left;
            internal long Right;
        }
    }
}

/*
 * Marks a public property as the object's primary key; the attribute holds no data and only nests
 * small internal holder types for a value, a text, a character array and a column's details.
 */
using System;
using System.Runtime.InteropServices;

namespace KellermanSoftware.NinjaDatabasePro
{
    /// <summary>
    /// Decorate a public property as the primary key of the object
    /// </summary>
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
        internal sealed class ValueHolder
        {
            internal global::Indexing.BlockKind Value;
        }

        internal sealed class TextHolder
        {
            internal string Text;
        }

        /// <summary>
        /// LayoutKind.Auto lets the runtime reorder these fields, so this struct cannot be
        /// marshaled to unmanaged code.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct CharBuffer
        {
            internal char[] Chars;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct ColumnInfo
        {
            internal byte[] Data;
            internal Type SourceType;
            internal long Key;
            internal Relationship? Relation;
            internal Type TargetType;
            internal object Payload;
        }
    }
}

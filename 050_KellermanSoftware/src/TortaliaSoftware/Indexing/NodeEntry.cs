/*
 * Pairs a DataRecord with a long offset, keeping the record inside a StorageWriter.StateHolder,
 * and adds static helpers that each make one library call when their two guard integers XOR to a
 * fixed value and otherwise return null or the unchanged input. Two nested types carry a table
 * index list with its NinjaDbPro database, and a single PropertyInfo.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;
using TortaliaSoftware.NinjaWinRTDatabase;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.SerializationWinRT;

namespace TortaliaSoftware.Indexing
{
    internal sealed class NodeEntry
    {
        private long offset;
        /// <summary>
        /// The record is kept in the holder's Content rather than in a field of its own, so
        /// GetTarget returns whatever the holder currently stores.
        /// </summary>
        private StorageWriter.StateHolder holder = new StorageWriter.StateHolder();

        /// <summary>
        /// The target is set before the offset; neither is checked, so a null record or a negative
        /// offset is stored as given.
        /// </summary>
        public NodeEntry(DataRecord target, long offset)
        {
            SetTarget(target);
            SetOffset(offset);
        }

        public DataRecord GetTarget()
        {
            return holder.Content;
        }

        private void SetTarget(DataRecord target)
        {
            holder.Content = target;
        }

        public long GetOffset()
        {
            return offset;
        }

        public void SetOffset(long value)
        {
            offset = value;
        }

        internal static string FormatText<T0>(T0 format, object[] args, int guardA, int guardB)
            where T0 : class
        {
            // Example: guardA 80 and guardB 12 give 80 ^ 12 = 92, so formatting runs; any other
            // pair returns null.
            if ((guardA ^ guardB) != 92)
                return null;

            // A non-null format that is not a string fails the cast with InvalidCastException.
            return string.Format((string)(object)format, args);
        }

        internal static byte[] EncryptData<T0, T1>(T1 encryptor, byte[] data, T0 key, int guardA, short guardB)
            where T0 : class
            where T1 : Encryptor
        {
            // On a guard mismatch the input array comes back unencrypted rather than null.
            if ((guardA ^ guardB) != 43)
                return data;

            return encryptor.EncryptBytes(data, (string)(object)key);
        }

        internal static Assembly GetAssembly<T0>(T0 typeInfo, int guardA, int guardB)
            where T0 : TypeInfo
        {
            if ((guardA ^ guardB) != 6)
                return null;

            return typeInfo.Assembly;
        }

        internal static object CreateInstance<T0>(T0 type, short guardA, short guardB)
            where T0 : Type
        {
            if ((guardA ^ guardB) != 115)
                return null;

            // Activator needs a public parameterless constructor on type, otherwise it throws.
            return Activator.CreateInstance(type);
        }

        internal static string TrimText<T0>(T0 text, char[] trimChars, int guardA, short guardB)
            where T0 : class
        {
            if ((guardA ^ guardB) != 40)
                return null;

            // Only trailing characters found in trimChars are removed; leading ones stay.
            return ((string)(object)text).TrimEnd(trimChars);
        }

        internal sealed class DatabaseContext
        {
            internal List<TableIndex> Indexes;
            internal NinjaDbPro Database;

            internal DatabaseContext()
            {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PropertyHolder
        {
            internal PropertyInfo Property;
        }
    }
}

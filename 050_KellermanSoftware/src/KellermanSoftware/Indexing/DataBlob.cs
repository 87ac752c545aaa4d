/*
 * Holds a byte array together with its length and a timestamp, both fixed when the blob is built.
 * Static helpers each wrap one framework call: boolean conversion, type inspection, formatted
 * appending, reading ticks or dividing decimals. A nested class gathers fields with no logic of
 * its own, and a struct pairs a state object with a task awaiter.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using Windows.Foundation;
using Windows.Storage;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using KellermanSoftware.SerializationWinRT;


namespace KellermanSoftware.Indexing
{
   internal sealed class DataBlob
    {
        private long length;
        private DateTime timestamp;
        private DisableAutoAttribute.ByteHolder holder;

        public DataBlob(byte[] data)
        {
            // The timestamp comes from Field.GetDateValue with these fixed arguments; SetTimestamp
            // can replace it later.
            SetTimestamp(KellermanSoftware.NinjaWinRTDatabase.Field.GetDateValue('Ǥ', 475));
            SetData(data);
            // A null array gives length 0; a 16-byte array gives 16. SetData and SetLength are
            // private and called only here, so length stays in step with the stored array.
            SetLength((long)(data == null ? 0 : data.Length));
        }

        public byte[] GetData()
        {
            // Returns whatever array the constructor received, including null.
            return holder.Bytes;
        }

        private void SetData(byte[] data)
        {
            holder.Bytes = data;
        }

        public long GetLength()
        {
            return length;
        }

        private void SetLength(long value)
        {
            length = value;
        }

        public DateTime GetTimestamp()
        {
            return timestamp;
        }

        public void SetTimestamp(DateTime value)
        {
            timestamp = value;
        }

        /// <summary>
        /// Key and seed are not read. A null value gives false; a value Convert cannot turn into a
        /// boolean makes it throw, for example a string other than "True" or "False".
        /// </summary>
        [System.Security.SecuritySafeCritical]
        internal static bool ConvertToBoolean<T0>(T0 value, char key, int seed)
        {
            return Convert.ToBoolean((object)value);
        }

        [System.Security.SecuritySafeCritical]
        internal static bool IsValueTypeOf<T0>(T0 type, int seed, char key) where T0 : TypeInfo
        {
            return ((TypeInfo)type).IsValueType;
        }

        [System.Security.SecuritySafeCritical]
        internal static StringBuilder AppendFormatted<T0, T1>(T0 builder, T1 format, object[] args, short seed, char key) where T0 : StringBuilder where T1 : class
        {
            // The format is cast to string, so a T1 that is not a string throws
            // InvalidCastException before anything is appended.
            return builder.AppendFormat((string)(object)format, args);
        }

        [System.Security.SecuritySafeCritical]
        internal static bool IsPrimitiveOf<T0>(T0 type, short seed, char key) where T0 : TypeInfo
        {
            return ((TypeInfo)type).IsPrimitive;
        }

        [System.Security.SecuritySafeCritical]
        internal static long GetTicks(ref DateTime value, int seed, char key)
        {
            return value.Ticks;
        }

        [System.Security.SecuritySafeCritical]
        internal static decimal DivideDecimal(decimal dividend, decimal divisor, int seed, char key)
        {
            // A zero divisor throws DivideByZeroException; 7m and 2m give 3.5m.
            return dividend / divisor;
        }

        /// <summary>
        /// Has no logic: every field starts at its default (null, zero or false) until a caller
        /// sets it.
        /// </summary>
        internal sealed class SerializationContext
        {
            internal int Count;
            internal bool IsDirty;
            internal string Name;
            internal IStorage Storage;
            internal IStorageStream Stream;
            internal RecordIndex2 Reader;
            internal Serializer Formatter;
            internal Dictionary<Type, int> TypeIds;
            internal Dictionary<Type, long> TypeOffsets;
            internal Dictionary<int, List<long>> OffsetLists;
            internal List<DataRecord> Items;
            internal DatabaseStatus Header;
            internal SyncMode Layout;
            internal bool IsLoaded;
            internal SchemaManager Index;
            internal RecordIndex Cache;
            internal DataRecord Buffer;
            internal Dictionary<int, Dictionary<long, long>> NestedOffsets;
            internal Dictionary<long, int> OffsetIndex;
            internal bool IsClosed;
            internal bool IsReadOnly;
            internal decimal Total;
            internal string Label;
            internal uint Version;
            internal string Description;

            internal SerializationContext()
            {
            }
        }

        /// <summary>
        /// Auto layout lets the runtime choose the order of the two fields in memory.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct PendingAwait
        {
            internal object State;
            internal TaskAwaiter Awaiter;
        }
    }
}

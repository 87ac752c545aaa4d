/*
 * Represents a time span between two tick values, tied to a parent BlockKind, and gathers static
 * helpers that each make one framework call after casting their generic arguments to the concrete
 * types that call needs. A TimeWindow gets its parent and tick bounds once, in the constructor,
 * and exposes them only through accessor methods. The helpers share no state, and each one returns
 * or applies the result of its single call.
 */
using KellermanSoftware.SerializationWinRT;
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using Encryptor = KellermanSoftware.SerializationWinRT.Encryptor;

namespace KellermanSoftware.Indexing
{
    sealed class TimeWindow
    {
        /// <summary>
        /// Both bounds are read-only after construction, and the constructor does not check that
        /// start comes before end.
        /// </summary>
        private readonly long startTicks;
        private readonly long endTicks;
        private KellermanSoftware.NinjaWinRTDatabase.Attributes.NotNullAttribute.ValueHolder holder;

        /// <summary>
        /// Returns the parent that the constructor stored in holder.
        /// </summary>
        public BlockKind Parent()
        {
            return holder.Value;
        }

        public long StartTicks()
        {
            return startTicks;
        }

        public long EndTicks()
        {
            return endTicks;
        }

        public TimeWindow(BlockKind parent, long startTicks, long endTicks)
        {
            this.holder.Value = parent;
            this.startTicks = startTicks;
            this.endTicks = endTicks;
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static DateTime AddMinutes(ref DateTime date, double minutes, short check1, char check2)
        {
            return date.AddMinutes(minutes);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static bool IsGenericTypeInfo<T>(T typeInfo, char check1, short check2)
            where T : TypeInfo
        {
            return ((TypeInfo)typeInfo).IsGenericType;
        }

        /// <summary>
        /// The value is boxed and passed to Convert.ToUInt16, so anything outside 0 to 65535, such
        /// as 70000 or -1, raises OverflowException.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute]
        internal static ushort ToUInt16Value<T>(T value, short check1, short check2)
        {
            return Convert.ToUInt16((object)value);
        }

        /// <summary>
        /// The text is cast through object to string, and Substring throws when startIndex plus
        /// length exceeds the text, as with "abc", 1, 3.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute]
        internal static string SubstringOf<T>(T text, int startIndex, int length, int check1, char check2)
            where T : class
        {
            return ((string)(object)text).Substring(startIndex, length);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static long SeekStream<T>(T stream, long offset, SeekOrigin origin, short check1, char check2)
            where T : Stream
        {
            return ((Stream)stream).Seek(offset, origin);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static object GetFieldValue<TTarget, TField>(TField field, TTarget target, char check1, int check2)
            where TField : FieldInfo
        {
            return ((FieldInfo)field).GetValue((object)target);
        }

        /// <summary>
        /// The caller must already hold the lock on lockObject; the wait releases that lock and
        /// takes it back before returning.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute]
        internal static bool WaitOnMonitor<T>(T lockObject, short check1, char check2)
        {
            return Monitor.Wait((object)lockObject);
        }

        /// <summary>
        /// The type parameters are listed in a different order from the arguments, but the values
        /// are concatenated as first, second, third.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute]
        internal static string ConcatToString<TFirst, TThird, TSecond>(TFirst first, TSecond second, TThird third, int check1, int check2)
        {
            return string.Concat((object)first, (object)second, (object)third);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static string FormatDateTime<T>(ref DateTime date, T format, short check1, char check2)
            where T : class
        {
            return date.ToString((string)(object)format);
        }

        [System.Security.SecuritySafeCriticalAttribute]
        internal static void ApplySalt<TSalt, TEncryptor>(TEncryptor encryptor, TSalt salt, char check1, int check2)
            where TSalt : class
            where TEncryptor : Encryptor
        {
            encryptor.Salt = (string)(object)salt;
        }

        /// <summary>
        /// Creates one dimension for each entry in lengths, so {2, 3} gives a 2 by 3 array of
        /// elementType.
        /// </summary>
        [System.Security.SecuritySafeCriticalAttribute]
        internal static Array CreateArray<T>(T elementType, int[] lengths, short check1, int check2)
            where T : Type
        {
            return Array.CreateInstance((Type)elementType, lengths);
        }

        /// <summary>
        /// Holds a single mutable label, which is null until it is assigned.
        /// </summary>
        internal sealed class LabelHolder
        {
            internal string Label;

            internal LabelHolder()
            {
            }
        }
    }
}

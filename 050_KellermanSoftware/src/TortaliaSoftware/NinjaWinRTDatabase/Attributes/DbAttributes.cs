/*
 * Declares PrimaryKeyAttribute and RequiredAttribute for marking properties, with
 * PrimaryKeyAttribute also holding static helpers that each make one framework call when two guard
 * values XOR to a fixed constant and otherwise return a fallback. The fallbacks differ: null for
 * the builder, culture and task helpers, typeof(SchemaClass) for the base type, 0L and 1 for the
 * numeric conversions.
 */
using System;
using TortaliaSoftware.NinjaWinRTDatabase.Indices;
using TortaliaSoftware.NinjaWinRTDatabase.Storages;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using Windows.Foundation;
using Windows.Storage;
using TortaliaSoftware.SerializationWinRT;

namespace TortaliaSoftware.NinjaWinRTDatabase.Attributes
{
    [AttributeUsage(AttributeTargets.Property)]
    public sealed class PrimaryKeyAttribute : Attribute
    {
        internal static StringBuilder AppendKey<T0, T1>(T1 builder, T0 key, short guardA, short guardB)
            where T0 : class
            where T1 : StringBuilder
        {
            // Example: guardA 40 and guardB 3 give 43, so key is appended and the same builder is
            // returned; any other pair appends nothing.
            if ((guardB ^ guardA) != 43)
                return null;

            return builder.Append((string)(object)key);
        }

        internal static CultureInfo GetCulture(int guardA, int guardB)
        {
            if ((guardB ^ guardA) != 68)
                return null;

            return CultureInfo.InvariantCulture;
        }

        internal static Type GetBaseType<T0>(T0 typeInfo, char guardA, int guardB)
            where T0 : TypeInfo
        {
            // A mismatch yields typeof(SchemaClass) instead of null; a matching call can still
            // return null when the type has no base type.
            if ((guardB ^ guardA) != 91)
                return typeof(SchemaClass);

            return typeInfo.BaseType;
        }

        internal static Task ConvertToTask<T0>(T0 action, short guardA, char guardB)
            where T0 : IAsyncAction
        {
            if ((guardB ^ guardA) != 57)
                return null;

            // AsTask wraps the WinRT IAsyncAction so callers can await it as a Task.
            return action.AsTask();
        }

        internal static long ConvertToLong(ulong value, int guardA, char guardB)
        {
            if ((guardA ^ guardB) != 93)
                return 0L;

            // Convert.ToInt64 throws OverflowException for values above long.MaxValue.
            return Convert.ToInt64(value);
        }

        internal static int ConvertToInt(uint value, short guardA, short guardB)
        {
            // A mismatch returns 1, not 0; on a match Convert.ToInt32 throws OverflowException for
            // values above int.MaxValue.
            if ((guardB ^ guardA) != 89)
                return 1;

            return Convert.ToInt32(value);
        }

        internal sealed class TimingInfo
        {
            internal long Ticks;
            internal TimeSpan Timeout;

            internal TimingInfo()
            {
            }
        }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public sealed class RequiredAttribute : Attribute
    {
        internal static byte[] LookupBytes;
    }
}

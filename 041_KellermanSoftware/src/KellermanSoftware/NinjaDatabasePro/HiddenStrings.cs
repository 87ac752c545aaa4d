// The string decoders that the engine calls exist nowhere. Each is
// declared once, with the signature its callers use, and returns a stable token made from its own
// arguments: not a decoding and not the hidden text. Texts left unknown are listed in the README.
using System;
using System.Globalization;

// The token maker stands under the second vendor name, so that callers' "using
// TortaliaSoftware.NinjaDatabasePro;" compiles; the public classes are KellermanSoftware.NinjaDatabasePro's.
namespace TortaliaSoftware.NinjaDatabasePro
{
    internal static class HiddenStringToken
    {
        internal static string Make(string owner, params object[] args)
        {
            var parts = new string[args.Length];

            for (int i = 0; i < args.Length; i++)
            {
                parts[i] = args[i] == null ? "null" : Convert.ToString(args[i] is char ? (int)(char)args[i] : args[i], CultureInfo.InvariantCulture);
            }

            return "~" + owner + "." + string.Join(".", parts) + "~";
        }
    }
}

namespace KellermanSoftware.NinjaDatabasePro
{
    using TortaliaSoftware.NinjaDatabasePro;

    public sealed partial class IgnoreColumnAttribute
    {
        internal static string DecodeString(int a, int b, char c)
        {
            return HiddenStringToken.Make("IgnoreColumnAttribute", a, b, c);
        }

        internal static string DecodeTypeName(Type type, int a, int b)
        {
            return HiddenStringToken.Make("IgnoreColumnAttribute", type.Name, a, b);
        }
    }

    public partial class SchemaClass
    {
        internal static string DecodeString(int a, int b, int c)
        {
            return HiddenStringToken.Make("SchemaClass", a, b, c);
        }
    }

    public sealed partial class NinjaDbProException
    {
        internal static string DecodeMessage(int a, char b, int c, long d)
        {
            return HiddenStringToken.Make("NinjaDbProException", a, b, c, d);
        }
    }

    public sealed partial class NinjaDbPro
    {
        /// <summary>
        /// Names a decoder call of ObjectArrayStringSerializer (its type is passed as an argument).
        /// </summary>
        internal sealed class RewriteContext
        {
        }
    }
}

namespace KellermanSoftware.NinjaDatabasePro.Constraint
{
    using TortaliaSoftware.NinjaDatabasePro;

    public sealed partial class MaxLengthAttribute
    {
        internal static string DecodeString(object a, int b, int c)
        {
            return HiddenStringToken.Make("MaxLengthAttribute", a, b, c);
        }
    }
}

namespace Indexing
{
    internal sealed partial class ColumnMetadata
    {
        internal static string DecodeString(object a, int b, int c)
        {
            return TortaliaSoftware.NinjaDatabasePro.HiddenStringToken.Make("ColumnMetadata", a, b, c);
        }
    }

    internal sealed partial class IndexManager
    {
        internal static string DecodeString(object a, long b, int c, int d)
        {
            return TortaliaSoftware.NinjaDatabasePro.HiddenStringToken.Make("IndexManager", a, b, c, d);
        }
    }
}

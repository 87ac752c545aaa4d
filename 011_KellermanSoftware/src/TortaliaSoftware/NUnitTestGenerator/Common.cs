/*
 * Turns a type name, given as text, into literal source text for generated test code: a null or
 * empty argument, an upper or lower sample value, an ordinary default value, or an XML schema type
 * name. Each converter is a string switch on the exact type text, matched case-sensitively. C#
 * forms such as Int32[] and int? sit beside VB array forms such as Int32() and Int32(,), and
 * unknown names fall through to a fallback. GetMaxValue, GetMinValue and GetDefaultValue first
 * consult the shared Enumerations map, so it must be filled before they run if enum types are to
 * be recognised. GetAssemblyNameForClass separately walks up from a source file to the project
 * file that mentions it and reads that project's assembly name.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace TortaliaSoftware.NUnitTestGenerator
{
    /// <summary>
    /// General class with shared routines for parsing any language
    /// </summary>
    static class Common
    {
        /// <summary>
        /// Maps a type name, as it appears in the type text, to a substring of that name.
        /// GetMaxValue, GetMinValue and GetDefaultValue replace every occurrence of that substring
        /// with their own marker text: ".MaxValue.", ".MinValue" or "." respectively. The methods
        /// here only read the map, so entries must be added before those calls. A type missing from
        /// the map goes on to the ordinary switches.
        /// </summary>
        public static Dictionary<string, string> Enumerations = new Dictionary<string, string>();

        /// <summary>
        /// Given a class path, find the project file that includes the class, looking in the class folder
        /// and up to five parent folders, and return its assembly name
        /// </summary>
        /// <param name="classPath"></param>
        /// <returns></returns>
        public static string GetAssemblyNameForClass(string classPath)
        {
            // An empty string is the answer for every failure: no project found, no parent folder,
            // or any exception swallowed below.
            string result = string.Empty;

            try
            {
                // ToLower makes the extension test case-insensitive, so Class1.VB counts as Visual
                // Basic and only .vbproj files are searched; any other extension searches .csproj
                // files. A null path throws here, and the outer catch turns that into an empty
                // result.
                bool isVisualBasic = classPath.ToLower().EndsWith(".vb");
                string folder = Path.GetDirectoryName(classPath);
                // Only the bare file name is kept, so the match below ignores which folder the
                // project refers to the file from.
                string fileName = Path.GetFileName(classPath);

                // There are six passes: the class's own folder at level 5, then each of up to five
                // parents, stopping at the first project that mentions the file. For
                // C:\a\b\c\Foo.cs the passes look at c, b, a and C:\. Then the parent of the root
                // comes back null, GetFiles on null throws, and the outer catch returns an empty
                // string.
                for (int level = 5; level >= 0; level--)
                {
                    string[] projectFiles = isVisualBasic
                        ? Directory.GetFiles(folder, "*.vbproj")
                        : Directory.GetFiles(folder, "*.csproj");

                    // Projects are tried in the order GetFiles returns them, and the first one
                    // whose text contains the file name wins, even if a later project in the same
                    // folder also lists it.
                    for (int i = 0; i < projectFiles.Length; i++)
                    {
                        // The whole project file is read as plain text. No XML parsing is done, so
                        // the checks below are substring searches.
                        string projectText = File.ReadAllText(projectFiles[i], Encoding.Default);

                        // This is a substring test: any occurrence of the name anywhere in the
                        // project text counts, including inside a longer file name, so Foo.cs
                        // matches a project that only lists MyFoo.cs.
                        if (projectText.Contains(fileName))
                        {
                            // start is the first character after the opening tag, and end is
                            // searched from there, so the first AssemblyName element in the file
                            // is the one returned. If neither tag is present, IndexOf yields -1,
                            // start becomes 13 and end -1. Substring then gets a negative length
                            // and throws, and the outer catch gives an empty result.
                            int start = projectText.IndexOf("<AssemblyName>") + "<AssemblyName>".Length;
                            int end = projectText.IndexOf("</AssemblyName>", start);
                            return projectText.Substring(start, end - start);
                        }
                    }

                    try
                    {
                        // Moves up one folder for the next pass. If this throws, the search ends
                        // with an empty result instead of passing the error on.
                        folder = Path.GetDirectoryName(folder);
                    }
                    catch
                    {
                        return result;
                    }
                }
            }
            catch
            {
            }

            // Reached when all passes find nothing or when an exception escaped the loop.
            return result;
        }

        /// <summary>
        /// Returns source text for a "nothing" argument of the given type. Nullable names give a
        /// typed null, value types give zero, false or MinValue, and array names in C# or VB form
        /// give an empty array literal. For example, "Int16" gives "(Int16)0" and "UInt32()" gives
        /// "new UInt32[]{}". fileExtension is read only for unlisted types.
        /// </summary>
        public static string GetNullValue(string fileExtension, string valueType)
        {
            string result = string.Empty;

            // Matching is exact and case-sensitive: "Int32" and "int?" are listed but "int" and
            // "Int32?" are not, so those two reach the default branch.
            switch (valueType)
            {
                case "char?":
                    // The cast keeps the null typed, so the text can stand where a nullable char
                    // is expected without relying on inference.
                    result = "(char?)null";
                    break;
                case "Char?":
                    result = "(Char?)null";
                    break;
                case "object":
                    result = "null";
                    break;
                case "string":
                    result = "null";
                    break;
                case "Boolean":
                    result = "false";
                    break;
                case "Char":
                    // The Char case gives the default char value, not null, because Char here is
                    // the non-nullable value type.
                    result = "default(System.Char)";
                    break;
                case "DateTime":
                    // DateTime has no zero literal, so its smallest value stands in as the empty
                    // case.
                    result = "DateTime.MinValue";
                    break;
                case "Decimal":
                    result = "0.0M";
                    break;
                case "Double":
                    result = "0.0";
                    break;
                case "Int16":
                    result = "(Int16)0";
                    break;
                case "Int32":
                    result = "0";
                    break;
                case "Int64":
                    result = "0";
                    break;
                case "Single":
                    result = "0.0f";
                    break;
                case "UInt16":
                    result = "(UInt16)0";
                    break;
                case "UInt32":
                    result = "(UInt32)0";
                    break;
                case "UInt64":
                    result = "0";
                    break;
                case "int?":
                    result = "(int?)null";
                    break;
                case "long?":
                    result = "(long?)null";
                    break;
                case "uint?":
                    result = "(uint?)null";
                    break;
                case "ulong?":
                    result = "(ulong?)null";
                    break;
                case "short?":
                    result = "(short?)null";
                    break;
                case "ushort?":
                    result = "(ushort?)null";
                    break;
                case "sbyte?":
                    result = "(sbyte?)null";
                    break;
                case "byte?":
                    result = "(byte?)null";
                    break;
                case "decimal?":
                    result = "(decimal?)null";
                    break;
                // The (,) and () keys are VB array spellings, yet they produce C# array creation
                // text with no elements, in the same form as the [] keys further down.
                case "Char(,)":
                    result = "new Char[,]{}";
                    break;
                case "Int16(,)":
                    result = "new Int16[,]{}";
                    break;
                case "Int32(,)":
                    result = "new Int32[,]{}";
                    break;
                case "Int64(,)":
                    result = "new Int64[,]{}";
                    break;
                case "object(,)":
                    result = "new object[,]{}";
                    break;
                case "String(,)":
                    result = "new String[,]{}";
                    break;
                case "UInt16(,)":
                    result = "new UInt16[,]{}";
                    break;
                case "UInt32(,)":
                    result = "new UInt32[,]{}";
                    break;
                case "UInt64(,)":
                    result = "new UInt64[,]{}";
                    break;
                case "Char()":
                    result = "new Char[]{}";
                    break;
                case "Int16()":
                    result = "new Int16[]{}";
                    break;
                case "Int32()":
                    result = "new Int32[]{}";
                    break;
                case "Int64()":
                    result = "new Int64[]{}";
                    break;
                case "object()":
                    result = "new object[]{}";
                    break;
                case "String()":
                    result = "new String[]{}";
                    break;
                case "UInt16()":
                    result = "new UInt16[]{}";
                    break;
                case "UInt32()":
                    result = "new UInt32[]{}";
                    break;
                case "UInt64()":
                    result = "new UInt64[]{}";
                    break;
                case "Char[]":
                    result = "new Char[]{}";
                    break;
                case "Int16[]":
                    result = "new Int16[]{}";
                    break;
                case "Int32[]":
                    result = "new Int32[]{}";
                    break;
                case "Int64[]":
                    result = "new Int64[]{}";
                    break;
                case "object[]":
                    result = "new object[]{}";
                    break;
                case "String[]":
                    result = "new String[]{}";
                    break;
                case "UInt16[]":
                    result = "new UInt16[]{}";
                    break;
                case "UInt32[]":
                    result = "new UInt32[]{}";
                    break;
                case "UInt64[]":
                    result = "new UInt64[]{}";
                    break;
                // Plain byte, sbyte and decimal get a nullable cast of null here, unlike the
                // capitalised value types above, which get zero.
                case "byte":
                    result = "(byte?)null";
                    break;
                case "sbyte":
                    result = "(sbyte?)null";
                    break;
                case "decimal":
                    result = "(decimal?)null";
                    break;
                default:
                    // Only these three spellings of the VB extension give Nothing; any other
                    // extension, including mixed case such as ".vB", gives null. For "Customer"
                    // with ".vb" the result is "Nothing", and with ".cs" it is "null".
                    if (fileExtension == ".vb" || fileExtension == ".Vb" || fileExtension == ".VB")
                    {
                        result = "Nothing";
                    }
                    else
                    {
                        result = "null";
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns source text meant as an upper-end sample of the given type. Null, object, string
        /// and known enum names are settled first. Most other names then come back with [] turned
        /// into [1]. Only names ending in ? or starting with sbyte, byte, ulong, uint or ushort
        /// reach the second switch.
        /// </summary>
        public static string GetMaxValue(string valueType)
        {
            string result = string.Empty;

            switch (valueType)
            {
                // A null type name is handled as a switch case before any string method runs, so
                // the StartsWith calls below never see null.
                case null:
                    return "null";
                //Reference types
                case "object":
                    return "null";
                case "string":
                    // For a string the sample is the empty string, not a long one, and it is
                    // written fully qualified.
                    return "System.String.Empty";
                default:
                    {
                        // For a name in Enumerations, every occurrence of its stored substring is
                        // replaced with ".MaxValue." and the result is returned at once, skipping
                        // the later steps.
                        if (Enumerations.ContainsKey(valueType))
                        {
                            //Enumeration 
                            string value = string.Empty;
                            Enumerations.TryGetValue(valueType, out value);
                            return valueType.Replace(value, ".MaxValue.");
                        }

                        break;
                    }
            }

            // The prefix tests are case-sensitive, so "UInt32" and "Byte" match neither "uint" nor
            // "byte" and take this early exit. Traced: "Int32[]" becomes "Int32[1]", "DateTime"
            // stays "DateTime", and "UInt64()" comes back unchanged because it holds no [].
            if (!valueType.EndsWith("?") && !valueType.StartsWith("sbyte")
                && !valueType.StartsWith("byte")
                && !valueType.StartsWith("ulong")
                && !valueType.StartsWith("uint")
                && !valueType.StartsWith("ushort"))
            {
                result = valueType.Replace("[]", "[1]");
                return result;
            }

            // Reached only by nullable names and by names starting with one of the five prefixes
            // above. A name here with no case below, such as "uint", "ulong" or "byte[]", leaves
            // result empty.
            switch (valueType)
            {
                case "char?":
                    result = "(char?)null";
                    break;
                case "Char?":
                    result = "(Char?)null";
                    break;
                case "object":
                    result = "null";
                    break;
                case "string":
                    result = "null";
                    break;
                case "Boolean":
                    result = "false";
                    break;
                case "Char":
                    result = "null";
                    break;
                case "DateTime":
                    // DateTime gets its largest value; none of the other capitalised value types
                    // returns a maximum constant.
                    result = "DateTime.MaxValue";
                    break;
                case "Decimal":
                    result = "0.0M";
                    break;
                case "Double":
                    result = "0.0";
                    break;
                case "Int16":
                    result = "(Int16)0";
                    break;
                case "Int32":
                    result = "(Int32)0";
                    break;
                case "Int64":
                    result = "0";
                    break;
                case "Single":
                    result = "0.0f";
                    break;
                case "UInt16":
                    result = "(UInt16)0";
                    break;
                case "UInt32":
                    result = "(UInt32)0";
                    break;
                case "UInt64":
                    result = "(UInt16)0";
                    break;
                case "int?":
                    result = "(int?)null";
                    break;
                case "long?":
                    result = "(long?)null";
                    break;
                case "uint?":
                    result = "(uint?)null";
                    break;
                case "ulong?":
                    result = "(ulong?)null";
                    break;
                case "short?":
                    result = "(short?)null";
                    break;
                case "ushort?":
                    result = "(ushort?)null";
                    break;
                case "sbyte?":
                    result = "(sbyte?)null";
                    break;
                case "byte?":
                    result = "(byte?)null";
                    break;
                case "decimal?":
                    result = "(decimal?)null";
                    break;
                case "Char(,)":
                    result = "new Char[,]";
                    break;
                case "Int16(,)":
                    result = "new Int16[,]";
                    break;
                case "Int32(,)":
                    result = "new Int32[,]";
                    break;
                case "Int64(,)":
                    result = "new Int64[,]";
                    break;
                case "object(,)":
                    result = "new object[,]";
                    break;
                case "String(,)":
                    result = "new String[,]";
                    break;
                case "UInt16(,)":
                    result = "new UInt16[,]";
                    break;
                case "UInt32(,)":
                    result = "new UInt32[,]";
                    break;
                case "UInt64(,)":
                    result = "new UInt64[,]";
                    break;
                case "Char()":
                    result = "new Char[]";
                    break;
                case "Int16()":
                    result = "new Int16[]";
                    break;
                case "Int32()":
                    result = "new Int32[]";
                    break;
                case "Int64()":
                    result = "new Int64[]";
                    break;
                case "object()":
                    result = "new object[]";
                    break;
                case "String()":
                    result = "new String[]";
                    break;
                case "UInt16()":
                    result = "new UInt16[]";
                    break;
                case "UInt32()":
                    result = "new UInt32[]";
                    break;
                case "UInt64()":
                    result = "new UInt64[]";
                    break;
                case "Char[]":
                    result = "new Char[]{{MaxValue}}";
                    break;
                case "Int16[]":
                    result = "new Int16[]{{MaxValue}}";
                    break;
                case "Int32[]":
                    result = "new Int32[]{{MaxValue}}";
                    break;
                case "Int64[]":
                    result = "new Int64[]{{MaxValue}}";
                    break;
                case "object[]":
                    result = "new object[]{{null}}";
                    break;
                case "String[]":
                    result = "new String[]{{MaxValue}}";
                    break;
                case "UInt16[]":
                    result = "new UInt16[]{{MaxValue}}";
                    break;
                case "UInt32[]":
                    result = "new UInt32[]{{MaxValue}}";
                    break;
                case "UInt64[]":
                    result = "new UInt64[]{{MaxValue}}";
                    break;
                // Plain byte and sbyte pass the prefix filter and land here, giving a nullable
                // cast of null rather than a number.
                case "byte":
                    result = "(byte?)null";
                    break;
                case "sbyte":
                    result = "(sbyte?)null";
                    break;
                case "decimal":
                    result = "(decimal?)null";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Follows the same order as GetMaxValue: null first, then object and string, then enum
        /// names, then the prefix filter and the second switch. Names that pass the filter but have
        /// no case give an empty string.
        /// </summary>
        public static string GetMinValue(string valueType)
        {
            string result = string.Empty;

            // Checked before the switch so that null never reaches the string methods below.
            if (valueType == null)
            {
                return "null";
            }

            switch (valueType)
            {
                //Reference types
                case "object":
                    return "null";
                case "string":
                    // As in GetMaxValue, a string gets the empty string, written fully qualified.
                    return "System.String.Empty";
                default:
                    {

                        // Enum names have their stored substring replaced with ".MinValue". Unlike
                        // GetMaxValue, no trailing dot is added.
                        if (Enumerations.ContainsKey(valueType))
                        {
                            //Enumeration 
                            string value = string.Empty;
                            Enumerations.TryGetValue(valueType, out value);
                            return valueType.Replace(value, ".MinValue");
                        }

                        break;
                    }
            }

            // This uses the same case-sensitive filter as GetMaxValue. A name that takes this exit
            // comes back exactly as given, so "Int32[]" stays "Int32[]" and "DateTime" stays
            // "DateTime".
            if (!valueType.EndsWith("?") && !valueType.StartsWith("sbyte")
                && !valueType.StartsWith("byte")
                && !valueType.StartsWith("ulong")
                && !valueType.StartsWith("uint")
                && !valueType.StartsWith("ushort"))
            {
                result = valueType.Replace("[]", "[]");
                return result;
            }

            // Only nullable names and names with the five prefixes get here. For example,
            // "ushort?" gives "(ushort?)null", while "uint" or "byte[]" have no case and give an
            // empty string.
            switch (valueType)
            {
                case "char?":
                    result = "(char?)null";
                    break;
                case "Char?":
                    result = "(Char?)null";
                    break;
                case "object":
                    result = "null";
                    break;
                case "string":
                    result = "null";
                    break;
                case "Boolean":
                    result = "false";
                    break;
                case "Char":
                    result = "null";
                    break;
                case "DateTime":
                    result = "DateTime.MinValue";
                    break;
                case "Decimal":
                    result = "0.0M";
                    break;
                case "Double":
                    result = "0.0";
                    break;
                case "Int16":
                    result = "(Int16)0";
                    break;
                case "Int32":
                    result = "(Int32)0";
                    break;
                case "Int64":
                    result = "0";
                    break;
                case "Single":
                    result = "0.0f";
                    break;
                case "UInt16":
                    result = "(UInt16)0";
                    break;
                case "UInt32":
                    result = "(UInt32)0";
                    break;
                case "UInt64":
                    result = "(UInt16)0";
                    break;
                case "int?":
                    result = "(int?)null";
                    break;
                case "long?":
                    result = "(long?)null";
                    break;
                case "uint?":
                    result = "(uint?)null";
                    break;
                case "ulong?":
                    result = "(ulong?)null";
                    break;
                case "short?":
                    result = "(short?)null";
                    break;
                case "ushort?":
                    result = "(ushort?)null";
                    break;
                case "sbyte?":
                    result = "(sbyte?)null";
                    break;
                case "byte?":
                    result = "(byte?)null";
                    break;
                case "decimal?":
                    result = "(decimal?)null";
                    break;
                case "Char(,)":
                    result = "new Char[,]";
                    break;
                case "Int16(,)":
                    result = "new Int16[,]";
                    break;
                case "Int32(,)":
                    result = "new Int32[,]";
                    break;
                case "Int64(,)":
                    result = "new Int64[,]";
                    break;
                case "object(,)":
                    result = "new object[,]";
                    break;
                case "String(,)":
                    result = "new String[,]";
                    break;
                case "UInt16(,)":
                    result = "new UInt16[,]";
                    break;
                case "UInt32(,)":
                    result = "new UInt32[,]";
                    break;
                case "UInt64(,)":
                    result = "new UInt64[,]";
                    break;
                case "Char()":
                    result = "new Char[]";
                    break;
                case "Int16()":
                    result = "new Int16[]";
                    break;
                case "Int32()":
                    result = "new Int32[]";
                    break;
                case "Int64()":
                    result = "new Int64[]";
                    break;
                case "object()":
                    result = "new object[]";
                    break;
                case "String()":
                    result = "new String[]";
                    break;
                case "UInt16()":
                    result = "new UInt16[]";
                    break;
                case "UInt32()":
                    result = "new UInt32[]";
                    break;
                case "UInt64()":
                    result = "new UInt64[]";
                    break;
                case "Char[]":
                    result = "new Char[]";
                    break;
                case "Int16[]":
                    result = "new Int16[]";
                    break;
                case "Int32[]":
                    result = "new Int32[]";
                    break;
                case "Int64[]":
                    result = "new Int64[]";
                    break;
                case "object[]":
                    result = "new object[]";
                    break;
                case "String[]":
                    result = "new String[]";
                    break;
                case "UInt16[]":
                    result = "new UInt16[]";
                    break;
                case "UInt32[]":
                    result = "new UInt32[]";
                    break;
                case "UInt64[]":
                    result = "new UInt64[]";
                    break;
                // Plain byte and sbyte pass the prefix filter and, as in GetMaxValue, get a
                // nullable cast of null.
                case "byte":
                    result = "(byte?)null";
                    break;
                case "sbyte":
                    result = "(sbyte?)null";
                    break;
                case "decimal":
                    result = "(decimal?)null";
                    break;
            }

            return result;
        }

        /// <summary>
        /// Convert a type to a cooresponding xml type.  For example an int would be an xs:int
        /// </summary>
        /// <param name="valueType"></param>
        /// <returns></returns>
        public static string ConvertTypeToXsdType(string valueType)
        {
            // Every listed name sets result, and the default branch sets it too, so the empty
            // start value is never returned.
            string result = string.Empty;

            // Nullable names map to the same xs: type as their base type, so "int?" and "Int32"
            // both give "xs:int", and "byte?" gives "xs:unsignedByte".
            switch (valueType)
            {
                case "char?":
                    result = "xs:string"; //Chars are serialized as strings 
                    break;
                case "Char?":
                    result = "xs:string"; //Chars are serialized as strings
                    break;
                case "object":
                    // object maps to the schema's catch-all type, since no narrower type can be
                    // named.
                    result = "xs:anyType";
                    break;
                case "string":
                    result = "xs:string";
                    break;
                case "Boolean":
                    result = "xs:boolean";
                    break;
                case "Char":
                    result = "xs:string"; //Chars are serialized as strings
                    break;
                case "DateTime":
                    // DateTime maps to the combined date-and-time schema type, not to a date-only
                    // one.
                    result = "xs:dateTime";
                    break;
                case "Decimal":
                    result = "xs:decimal";
                    break;
                case "Double":
                    result = "xs:double";
                    break;
                case "Int16":
                    result = "xs:short";
                    break;
                case "Int32":
                    result = "xs:int";
                    break;
                case "Int64":
                    result = "xs:long";
                    break;
                case "Single":
                    result = "xs:float";
                    break;
                case "UInt16":
                    result = "xs:unsignedShort";
                    break;
                case "UInt32":
                    result = "xs:unsignedInt";
                    break;
                case "UInt64":
                    result = "xs:unsignedLong";
                    break;
                case "int?":
                    result = "xs:int";
                    break;
                case "long?":
                    result = "xs:long";
                    break;
                case "uint?":
                    result = "xs:unsignedInt";
                    break;
                case "ulong?":
                    result = "xs:unsignedLong";
                    break;
                case "short?":
                    result = "xs:short";
                    break;
                case "ushort?":
                    result = "xs:unsignedShort";
                    break;
                case "sbyte?":
                    result = "xs:byte";
                    break;
                case "byte?":
                    result = "xs:unsignedByte";
                    break;
                case "decimal?":
                    result = "xs:decimal";
                    break;
                // Array names in VB () or (,) form or C# [] form give an ArrayOf name with no xs:
                // prefix. One- and two-dimensional VB forms give the same name, so "Int32(,)" and
                // "Int32()" both give "ArrayOfInt".
                case "Char(,)":
                    result = "ArrayOfChar";
                    break;
                case "Int16(,)":
                    result = "ArrayOfShort";
                    break;
                case "Int32(,)":
                    result = "ArrayOfInt";
                    break;
                case "Int64(,)":
                    result = "ArrayOfLong";
                    break;
                case "object(,)":
                    result = "ArrayOfAnyType";
                    break;
                case "String(,)":
                    result = "ArrayOfString";
                    break;
                case "UInt16(,)":
                    result = "ArrayOfUnsignedShort";
                    break;
                case "UInt32(,)":
                    result = "ArrayOfUnsignedInt";
                    break;
                case "UInt64(,)":
                    result = "ArrayOfUnsignedLong";
                    break;
                case "Char()":
                    result = "ArrayOfChar";
                    break;
                case "Int16()":
                    result = "ArrayOfShort";
                    break;
                case "Int32()":
                    result = "ArrayOfInt";
                    break;
                case "Int64()":
                    result = "ArrayOfLong";
                    break;
                case "object()":
                    result = "ArrayOfAnyType";
                    break;
                case "String()":
                    result = "ArrayOfString";
                    break;
                case "UInt16()":
                    result = "ArrayOfUnsignedShort";
                    break;
                case "UInt32()":
                    result = "ArrayOfUnsignedInt";
                    break;
                case "UInt64()":
                    result = "ArrayOfUnsignedLong";
                    break;
                case "Char[]":
                    result = "ArrayOfChar";
                    break;
                case "Int16[]":
                    result = "ArrayOfShort";
                    break;
                case "Int32[]":
                    result = "ArrayOfInt";
                    break;
                case "Int64[]":
                    result = "ArrayOfLong";
                    break;
                case "object[]":
                    result = "ArrayOfAnyType";
                    break;
                case "String[]":
                    result = "ArrayOfString";
                    break;
                case "UInt16[]":
                    result = "ArrayOfUnsignedShort";
                    break;
                case "UInt32[]":
                    result = "ArrayOfUnsignedInt";
                    break;
                case "UInt64[]":
                    result = "ArrayOfUnsignedLong";
                    break;
                // Plain byte maps to the unsigned schema byte and sbyte to the signed one, the
                // same as their nullable forms above.
                case "byte":
                    result = "xs:unsignedByte";
                    break;
                case "sbyte":
                    result = "xs:byte";
                    break;
                case "decimal":
                    result = "xs:decimal";
                    break;
                // Unlisted names, such as "Int32?" or a user type, are returned as given. A null
                // name also falls to this branch and comes back as null.
                default:
                    result = valueType;
                    break;
            }

            return result;
        }

        /// <summary>
        /// Returns source text for an ordinary default argument of the given type. Unlike
        /// GetNullValue, C# [] names give a one-element array and VB array names give default(...).
        /// There is no fallback branch, so an unlisted name such as "int" or "Customer" yields an
        /// empty string.
        /// </summary>
        public static string GetDefaultValue(string valueType)
        {
            // Checked before anything else so that the Enumerations lookup below never gets a null
            // key.
            if (valueType == null)
            {
                return "null";
            }

            string result = string.Empty;

            switch (valueType)
            {
                //Reference types
                case "object":
                    return "null";
                case "string":
                    // These are two quote characters, the C# empty string literal, so generated
                    // code gets "" rather than null.
                    return "\"\"";
                default:
                    {

                        // Enum names have their stored substring replaced with a single dot, and
                        // the result is returned straight away.
                        if (Enumerations.ContainsKey(valueType))
                        {
                            //Enumeration 
                            string value = string.Empty;
                            Enumerations.TryGetValue(valueType, out value);
                            return valueType.Replace(value, ".");
                        }

                        break;
                    }
            }

            switch (valueType)
            {
                // Nullable names give either default(T?) or a cast null. Both evaluate to a null
                // value of that nullable type.
                case "char?":
                    result = "default(char?)";
                    break;
                case "Char?":
                    result = "default(Char?)";
                    break;
                case "object":
                    result = "null";
                    break;
                case "string":
                    result = "default(String)";
                    break;
                case "Boolean":
                    result = "false";
                    break;
                case "Char":
                    result = "default(System.Char)";
                    break;
                case "DateTime":
                    // DateTime is written as default(...) text, which evaluates to its zero value
                    // in the generated code.
                    result = "default(System.DateTime)";
                    break;
                case "Decimal":
                    result = "0.0M";
                    break;
                case "Double":
                    result = "0.0";
                    break;
                case "Int16":
                    result = "(Int16)0";
                    break;
                case "Int32":
                    result = "(Int32)0";
                    break;
                case "Int64":
                    result = "(Int64)0";
                    break;
                case "Single":
                    result = "0.0f";
                    break;
                case "UInt16":
                    result = "(UInt16)0";
                    break;
                case "UInt32":
                    result = "(UInt32)0";
                    break;
                case "UInt64":
                    result = "(UInt64)0";
                    break;
                case "int?":
                    result = "(int?)null";
                    break;
                case "long?":
                    result = "(long?)null";
                    break;
                case "uint?":
                    result = "(uint?)null";
                    break;
                case "ulong?":
                    result = "(ulong?)null";
                    break;
                case "short?":
                    result = "(short?)null";
                    break;
                case "ushort?":
                    result = "(ushort?)null";
                    break;
                case "sbyte?":
                    result = "(sbyte?)null";
                    break;
                case "byte?":
                    result = "(byte?)null";
                    break;
                case "decimal?":
                    result = "(decimal?)null";
                    break;
                // VB array names give default(T[,]) or default(T[]) text, which evaluates to a
                // null array reference, not an empty array.
                case "Char(,)":
                    result = "default(Char[,])";
                    break;
                case "Int16(,)":
                    result = "default(Int16[,])";
                    break;
                case "Int32(,)":
                    result = "default(Int32[,])";
                    break;
                case "Int64(,)":
                    result = "default(Int64[,])";
                    break;
                case "object(,)":
                    result = "default(Object[,])";
                    break;
                case "String(,)":
                    result = "default(String[,])";
                    break;
                case "UInt16(,)":
                    result = "default(UInt16[,])";
                    break;
                case "UInt32(,)":
                    result = "default(UInt32[,])";
                    break;
                case "UInt64(,)":
                    result = "default(UInt64[,])";
                    break;
                case "Char()":
                    result = "default(Char[])";
                    break;
                case "Int16()":
                    result = "default(Int16[])";
                    break;
                case "Int32()":
                    result = "default(Int32[])";
                    break;
                case "Int64()":
                    result = "default(Int64[])";
                    break;
                case "object()":
                    result = "default(Object[])";
                    break;
                case "String()":
                    result = "default(String[])";
                    break;
                case "UInt16()":
                    result = "default(UInt16[])";
                    break;
                case "UInt32()":
                    result = "default(UInt32[])";
                    break;
                case "UInt64()":
                    result = "default(UInt64[])";
                    break;
                // C# array names get a one-element array: 'c' for chars, zero for numbers, and
                // later String.Empty for strings and null for objects.
                case "Char[]":
                    result = "new Char[]{'c'}";
                    break;
                case "Int16[]":
                    result = "new Int16[]{0}";
                    break;
                case "Int32[]":
                    result = "new Int32[]{0}";
                    break;
                case "Int64[]":
                    result = "new Int64[]{0}";
                    break;
                case "object[]":
                    result = "new object[]{null}";
                    break;
                case "String[]":
                    result = "new String[]{String.Empty}";
                    break;
                case "UInt16[]":
                    result = "new UInt16[]{0}";
                    break;
                case "UInt32[]":
                    result = "new UInt32[]{0}";
                    break;
                case "UInt64[]":
                    result = "new UInt64[]{0}";
                    break;
                // As in the other value methods, plain byte, sbyte and decimal give a nullable
                // cast of null rather than zero.
                case "byte":
                    result = "(byte?)null";
                    break;
                case "sbyte":
                    result = "(sbyte?)null";
                    break;
                case "decimal":
                    result = "(decimal?)null";
                    break;
            }

            // An empty result here means the name matched no case above.
            return result;
        }

    }
}

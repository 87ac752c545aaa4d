/*
 * Supplies C# source-text literals that generated unit tests pass as parameter values: one method
 * decides which types get a default literal instead of null, the other picks a minimum-value
 * literal per type name. Both match the type name as an exact, case-sensitive string and hand
 * anything not listed to shared helpers.
 */
using System;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Parses C# classes to create a C# unit testing file
    /// </summary>
    internal sealed partial class CSharpParser : BaseParser
    {

        /// <summary>
        /// Gets the default value of a null parameter
        /// </summary>
        /// <param name="type">The data type</param>
        /// <returns>Default value</returns>
        protected override string GetDefaultNullValue(string type)
        {
            // Listed names get their literal from GetDefaultValue; matching is exact, so spellings
            // not listed here, such as "int" or "bool", fall through and get null.
            switch (type)
            {
                case "string":
                case "Boolean":
                case "Char":
                case "Integer":
                case "Int16":
                case "Int32":
                case "Int64":
                case "UInt16":
                case "UInt32":
                case "UInt64":
                case "Single":
                case "Double":
                case "Decimal":
                case "Short":
                case "Long":
                case "Date":
                case "Nothing":
                case "void":
                case "Void":
                case "Byte":
                case "Hashtable":
                case "ArrayList":
                case "Nullable":
                case "IntPtr":
                case "SByte":
                case "IUnitTest":
                case "IDBContext":
                    return GetDefaultValue(type);
            }

            // Any other name, for example a class "Customer", yields ConstStr.Null as the argument
            // text.
            return ConstStr.Null;
        }

        /// <summary>
        /// Gets a minimum value unit testing value based on type
        /// </summary>
        protected override string GetMinValueImplementation(string type)
        {
            switch (type)
            {
                case "string":
                    // Wraps _minString in double quotes so the output is a C# string literal; its
                    // content is inserted without escaping.
                    return "\"" + _minString + "\"";
                case "Boolean":
                case "bool":
                    return ConstStr.False;
                case "Char":
                case "char":
                    return "'a'";
                case "Integer":
                case "int":
                    // "Integer" and "int" produce the literal 0, while "Int32" produces
                    // Int32.MinValue.
                    return "0";
                case "Int16":
                case "Short":
                    return "Int16.MinValue";
                case "Int32":
                    return "Int32.MinValue";
                case "Int64":
                case "Long":
                    return "Int64.MinValue";
                case "UInt16":
                    return "UInt16.MinValue";
                case "UInt32":
                    return "UInt32.MinValue";
                case "UInt64":
                    return "UInt64.MinValue";
                case "Single":
                    return "Single.MinValue";
                case "Double":
                    return "Double.MinValue";
                case "Decimal":
                    return "Decimal.MinValue";
                case "Date":
                case "DateTime":
                    return "DateTime.MinValue";
                case "Nothing":
                    // Uses the same null text that GetDefaultNullValue returns for unlisted types.
                    return ConstStr.Null;
                case "Byte":
                    return "Byte.MinValue";
                case "StringBuilder":
                    return "new StringBuilder()";
            }

            // Every unlisted name, for example "Customer", is passed unchanged to GetNewStatement,
            // and its result is used as the value text.
            return GetNewStatement(type);
        }
    }
}

/*
 * Maps a C# type name to an XSD type name and to C# expression text for a default value, in both
 * cases by exact string match. Built-in types are matched by the short framework names that nameof
 * produces, so "Int32" matches but "int" and "System.Int32" do not. Byte arrays match only as
 * "System.Byte[]", and XmlQualifiedName matches only by its full name. Unmatched names pass
 * through GetXsdType unchanged and get their default from GetNewStatement.
 */
using System;

namespace KellermanSoftware.NUnitTestGenerator_Library
{
    /// <summary>
    /// Translates C# types to XSD types
    /// </summary>
    internal sealed partial class CSharpParser : BaseParser
    {
        #region Methods

        /// <summary>
        /// Get the xsd data type based on the c# type
        /// </summary>
        protected override string GetXsdType(string type)
        {
            // Every integer and floating-point type, signed or unsigned, maps to xsd:decimal,
            // while Char, DayOfWeek and Guid map to xsd:string.
            switch (type)
            {
                case nameof(Boolean):
                    return "xsd:boolean";
                case nameof(Byte):
                    return "xsd:decimal";
                case "System.Byte[]":
                    return "xsd:base64Binary";
                case nameof(Char):
                    return "xsd:string";
                case nameof(DayOfWeek):
                    return "xsd:string";
                case nameof(DateTime):
                case nameof(DateTimeOffset):
                    return "xsd:dateTime";
                case nameof(Decimal):
                    return "xsd:decimal";
                case nameof(Double):
                    return "xsd:decimal";
                case nameof(Guid):
                    return "xsd:string";
                case nameof(Int16):
                    return "xsd:decimal";
                case nameof(Int32):
                    return "xsd:decimal";
                case nameof(Int64):
                    return "xsd:decimal";
                case nameof(SByte):
                    return "xsd:decimal";
                case nameof(Single):
                    return "xsd:decimal";
                case nameof(String):
                    return "xsd:string";
                // TimeSpan shares xsd:dateTime with DateTime and DateTimeOffset.
                case nameof(TimeSpan):
                    return "xsd:dateTime";
                case nameof(UInt16):
                    return "xsd:decimal";
                case nameof(UInt32):
                    return "xsd:decimal";
                case nameof(UInt64):
                    return "xsd:decimal";
                case "System.Xml.XmlQualifiedName":
                    return "xsd:QName";
                // Any other name, keyword aliases such as "int" included, is returned exactly as
                // given.
                default:
                    return type; //Class File Name
            }
        }

        /// <summary>
        /// Get the new statement for the specified type
        /// </summary>
        protected override string GetDefaultValue(string type)
        {
            // Each result is source text rather than a value: for Byte it is the characters
            // "(byte) 0", and for String it is two quote marks.
            switch (type)
            {
                case nameof(Boolean):
                    return "false";
                case nameof(Byte):
                    return "(byte) 0";
                case "System.Byte[]":
                    return "{}";
                case nameof(Char):
                    return "Char.MinValue";
                case nameof(DayOfWeek):
                    // Concatenating the enum value calls its ToString, so the result is
                    // "DayOfWeek.Friday".
                    return "DayOfWeek." + DayOfWeek.Friday;
                case nameof(DateTime):
                    // The DateTime, DateTimeOffset and TimeSpan defaults are expressions that are
                    // evaluated when the emitted code runs, so their values differ between runs.
                    return "DateTime.Now";
                case nameof(DateTimeOffset):
                    return "DateTimeOffset.Now";
                case nameof(Decimal):
                    return "0";
                case nameof(Double):
                    return "0";
                case nameof(Guid):
                    return "Guid.Empty";
                case nameof(Int16):
                    return "0";
                case nameof(Int32):
                    return "0";
                case nameof(Int64):
                    return "0";
                case nameof(SByte):
                    return "0";
                case nameof(Single):
                    return "0";
                case nameof(String):
                    return "\"\"";
                case nameof(TimeSpan):
                    return "DateTime.Now.TimeOfDay";
                case nameof(UInt16):
                    return "(UInt16) 0";
                case nameof(UInt32):
                    return "(uint) 0";
                case nameof(UInt64):
                    return "(UInt64) 0";
                case "System.Xml.XmlQualifiedName":
                    return "new System.Xml.XmlQualifiedName()";
                // Every type not listed, including user-defined types, takes its text from
                // GetNewStatement.
                default:
                    //User Defined Type
                    return GetNewStatement(type);
            }
        }
        #endregion
    }
}

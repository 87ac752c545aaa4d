/*
 * Offers string tests for guessing what kind of value a piece of text holds. One is a hand-written
 * Base64 shape check. The rest report whether the standard TryParse of a numeric, boolean or date
 * type accepts the text, and they discard the parsed value.
 */
using System;
using System.Linq;

namespace TortaliaSoftware.NetCodeGenerator.Logic.CodeParsers
{
    public static class TypeUtil
    {
        public static bool IsBase64String(string value)
        {
            // Base64 text comes in four-character groups, so a value that passes this test has at
            // least four characters. That keeps the two index decrements below in range.
            if (string.IsNullOrEmpty(value) || value.Length % 4 != 0 || value.Contains(' ') || value.Contains('\t') || value.Contains('\r') || value.Contains('\n'))
                return false;

            var index = value.Length - 1;

            // Up to two trailing '=' pads are skipped. For 'QQ==' the index goes from 3 to 1. In
            // 'Q===' the third '=' stays in range and the character check rejects it.
            if (value[index] == '=')
                index--;

            if (value[index] == '=')
                index--;

            for (var i = 0; i <= index; i++)
                if (IsInvalidBase64Character(value[i]))
                    return false;

            return true;
        }


        private static bool IsInvalidBase64Character(char value)
        {
            int valueAscii = value;

            // These are the ASCII ranges for '0'-'9', 'A'-'Z' and 'a'-'z'. Apart from them, the
            // last line lets through only '+' (43) and '/' (47).
            if (valueAscii >= 48 && valueAscii <= 57)
                return false;

            if (valueAscii >= 65 && valueAscii <= 90)
                return false;

            if (valueAscii >= 97 && valueAscii <= 122)
                return false;

            return valueAscii != 43 && valueAscii != 47;
        }

        /// <summary>
        /// These TryParse overloads use the current culture, so decimal and group separators depend
        /// on the machine's settings.
        /// </summary>
        public static bool IsDouble(string value)
        {
            return double.TryParse(value, out _);
        }

        public static bool IsSingle(string value)
        {
            return float.TryParse(value, out _);
        }

        public static bool IsInt64(string value)
        {
            return long.TryParse(value, out _);
        }

        public static bool IsUInt64(string value)
        {
            return ulong.TryParse(value, out _);
        }

        public static bool IsInt32(string value)
        {
            return int.TryParse(value, out _);
        }

        public static bool IsBoolean(string value)
        {
            return bool.TryParse(value, out _);
        }

        public static bool IsDecimal(string value)
        {
            return decimal.TryParse(value, out _);
        }

        public static bool IsDate(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return false;
            }
            return DateTime.TryParse(value, out _);
        }
        
    }
}

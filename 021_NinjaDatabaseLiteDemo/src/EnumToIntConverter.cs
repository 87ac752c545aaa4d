/*
 * Converts an enum value to its integer for binding, and converts back by parsing the value's text
 * as the target enum type.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Animation;
using System.Globalization;

namespace NinjaDatabaseLite.Demo
{
    public class EnumToIntConverter : IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            return (int)value;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The parse ignores case and accepts either a member name or a number, so 2 becomes
            // "2" and then the member whose value is 2.
            return Enum.Parse(targetType, value.ToString(), true);
        }
    }
}

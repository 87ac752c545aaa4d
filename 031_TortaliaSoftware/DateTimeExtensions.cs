using System;

namespace TortaliaSoftware.NetEmailValidation
{
    /// <summary>
    /// Date formatting the validation log uses
    /// </summary>
    internal static class DateTimeExtensions
    {
        /// <summary>
        /// The time in the long time pattern of the current culture
        /// </summary>
        public static string ToLongTimeString(DateTime value)
        {
            return value.ToLongTimeString();
        }
    }
}

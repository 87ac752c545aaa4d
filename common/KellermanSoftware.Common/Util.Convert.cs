/*
 * Each method passes its value unchanged to the ConvertUtil method of the same name and returns
 * that result, so callers of Util and of ConvertUtil get identical conversions.
 */
using System;

namespace KellermanSoftware.Common
{
    /// <summary>
    ///     The conversions callers reach through Util.
    /// </summary>
    public static partial class Util
    {
        public static string cStr(object value)
        {
            return ConvertUtil.cStr(value);
        }

        public static int cInt(object value)
        {
            return ConvertUtil.cInt(value);
        }

        public static bool cBool(object value)
        {
            return ConvertUtil.cBool(value);
        }

        public static DateTime cDate(object value)
        {
            return ConvertUtil.cDate(value);
        }
    }
}

using System;
using System.Collections.Generic;
using System.Text;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Utility methods
    /// </summary>
    internal static partial class Util
    {
        /// <summary>
        /// Convert bytes to MB
        /// </summary>
        /// <param name="bytes"></param>
        /// <returns></returns>
        public static double ConvertBytesToMegabytes(long bytes)
        {
            // Divides by 1024 twice in float arithmetic, so 1048576 bytes gives 1.0 and 1572864
            // gives 1.5; float precision carries into the returned double.
            return (bytes/1024f)/1024f;
        }

        /// <summary>
        /// Change a list of strings into Pipe|Delmited|string
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        public static string ListToPipeString(List<string> list)
        {
            // Capacity is only a guess of ten characters per entry; the builder grows past it as
            // needed.
            var sb = new StringBuilder(list.Count*10);

            for (int i = 0; i < list.Count; i++)
            {
                sb.Append(list[i]);

                // The separator goes between entries only, so ["a","b","c"] becomes "a|b|c" with
                // no trailing pipe.
                if (i < list.Count - 1)
                    sb.Append("|");
            }

            // An empty list, or one whose entries are all empty strings with a single entry,
            // yields string.Empty.
            if (sb.Length == 0)
                return string.Empty;

            return sb.ToString();
        }

        /// <summary>
        /// Change a Pipe|Delmited|String into a list of strings
        /// </summary>
        /// <param name="value"></param>
        /// <returns>Returns a list</returns>
        public static List<string> PipeStringToList(object value)
        {
            var pipeString = new List<string>();

            // Null and DBNull both give an empty list rather than null, so callers can iterate the
            // result directly.
            if (value != null && value != DBNull.Value)
            {
                string s = value.ToString();   
                // RemoveEmptyEntries drops blanks, so "a||b|" gives ["a","b"]; round-tripping
                // through ListToPipeString does not keep empty entries.
                var tempList = s.Split(new []{'|'}, StringSplitOptions.RemoveEmptyEntries);   
             
                pipeString.AddRange((string[]) tempList);
            }

            return pipeString;
        }
                
        /// <summary>
        /// An easy was to take off a certain ending based on what is passed in
        /// Example: Drupal sometimes sends http://filename.twimg.com and sometimes sends http://filename.twimg.com/
        /// </summary>
        /// <param name="sIn"></param>
        /// <param name="sTakeOff"></param>
        /// <returns></returns>
        public static string TakeOffEnd(string sIn, string sTakeOff) 
        {
            string s = sIn;

            // Only one occurrence of the ending is removed; "abc//" with "/" becomes "abc/".
            if (sIn.Length > 0)
            {
                if (s.EndsWith(sTakeOff))
                    s = s.Substring(0, s.Length - sTakeOff.Length);
            }
          
            return s;
        }

        /// <summary>
        /// Converts to a DB Null
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static object CDbNull(object value)
        {
            // Null becomes DBNull so the value can be bound as a database parameter; every other
            // value passes through unchanged.
            return (value == null || value == DBNull.Value ? DBNull.Value : value);
        }

        /// <summary>
        /// Converts to a date
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static DateTime CDate(object value)
        {
            // Null or DBNull yields DateTime.MinValue, not an exception; other values still throw
            // if Convert cannot parse them.
            DateTime d = DateTime.MinValue;
            if ((value != null) && value != DBNull.Value)
                d = Convert.ToDateTime(value);
            return d;
        }

        /// <summary>
        /// Converts to a String
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static string CString(object value)
        {
            // Null or DBNull yields an empty string, never null.
            string s = "";
            if ((value != null) && value != DBNull.Value)
                s = Convert.ToString(value);
            return s;
        }

        /// <summary>
        /// Converts to an integer
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static int CInt(object value)
        {
            // Null or DBNull yields 0, so a missing value and a stored zero look the same to the
            // caller.
            int i = 0;
            if ((value != null) && value != DBNull.Value)
                i = Convert.ToInt32(value);
            return i;
        }

        /// <summary>
        /// Converts to a long
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        public static long CLng(object value)
        {
            // Null or DBNull yields 0, as in CInt.
            long l = 0;
            if ((value != null) && value != DBNull.Value)
                l = Convert.ToInt64(value);
            return l;
        }

        /// <summary>
        /// Returns the special folder location as a string
        /// </summary>
        /// <param name="folderSpecial"></param>
        /// <returns></returns>
        internal static  string GetFolderSpecial(Environment.SpecialFolder folderSpecial)
        {
            string folder = Environment.GetFolderPath(folderSpecial);            
                            
            return folder;
        }

        /// <summary>
        /// Delete a database completely
        /// </summary>
        /// <param name="db"></param>
        internal static void DeleteDatabase(KellermanSoftware.NinjaDatabasePro.NinjaDbPro db)
        {
            // Removes the whole database, not just cached entries.
            db.DeleteEntireDatabase();
        }
    }
}

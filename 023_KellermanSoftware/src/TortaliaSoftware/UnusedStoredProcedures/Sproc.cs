/*
 * Pairs a procedure's owner with its name and builds the owner-qualified name from them.
 */
using System;

namespace TortaliaSoftware.UnusedStoredProcedures
{
    public class Sproc
    {
        public string Formatted
        {
            get
            {
                // With owner "dbo" and name "GetUser" the result is "[dbo].[GetUser]"; an empty
                // owner gives the bare name without brackets.
                if (string.IsNullOrEmpty(UserName))
                    return SprocName;
                else
                    return String.Format("[{0}].[{1}]", UserName, SprocName).Replace("[dbo].[dbo].", "[dbo].");
            }
        }

        public string UserName = string.Empty;
        public string SprocName = string.Empty;

    }
}

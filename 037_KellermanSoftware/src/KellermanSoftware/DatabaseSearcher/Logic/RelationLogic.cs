/*
 * Resolves the table shown on a result tab to its cached schema entry, using the tab's text to
 * decide the database and table name.
 */
using System.Linq;
using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer;
using KellermanSoftware.DatabaseSearcher.Entities;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    class RelationLogic
    {
        private CacheLogic _cacheLogic = new CacheLogic();

        //cannot use the database because the user may have changed it for a table search
        private Table GetCurrentTable(SearchParms parms, string selectedTabText)
        {
            string databaseName;
            string tableName;
            //could be {root}.{database}.{table} or just {table}
            if (selectedTabText.Contains("."))
            {
                // Dotted text is split with StringUtil.GetField at positions 1 and 2 to get the
                // database and table. Plain text takes the database of the first result.
                databaseName = StringUtil.GetField(selectedTabText, 1, ".");
                tableName = StringUtil.GetField(selectedTabText, 2, ".");
            }
            else
            {
                databaseName = parms.Results.First().DatabaseName;
                tableName = selectedTabText;
            }

            // The cache key joins the connection name and database name with no separator. The
            // table match ignores case and returns null when the table is not cached.
            var cache = _cacheLogic.LoadCache(parms.ConnectionName + databaseName, parms.Db.Provider);
            var table = cache.FirstOrDefault(o => o.TableName.ToLower() == tableName.ToLower());
            return table;
        }
    }
}

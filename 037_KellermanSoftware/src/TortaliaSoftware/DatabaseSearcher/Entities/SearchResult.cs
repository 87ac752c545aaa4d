/*
 * Records one table's match count and SQL within a database. Browsable(false) keeps the Table and
 * its result rows out of property grids and data-bound views.
 */
using TortaliaSoftware.NetDataAccessLayer;
using System.ComponentModel;
using System.Data;

namespace TortaliaSoftware.DatabaseSearcher.Entities
{
    public class SearchResult
    {
        public string DatabaseName { get; set; }
       
        public string TableName { get; set; }
        
        public int Matches { get; set; }

        public string SQL { get; set; }

        [Browsable(false)]
        public Table Table { get; set; }

        [Browsable(false)]
        public DataTable TableResult { get; set; }


    }
}

/*
 * Builds the SQL text for one page of a table query. IPagingLogic supplies the column list and the
 * whole statement, and AnsiPagingLogic fills both using the standard OFFSET and FETCH clauses,
 * selecting every column.
 */
using System;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Paging SQL of the providers.
    /// </summary>
    public interface IPagingLogic
    {
        string GetPagingColumns(PagingParameters pagingParameters);
        string BuildPagingSql(PagingParameters pagingParameters);
    }

    /// <summary>
    /// ANSI SQL paging: ORDER BY ... OFFSET n ROWS FETCH NEXT m ROWS ONLY.
    /// </summary>
    public class AnsiPagingLogic : IPagingLogic
    {
        /// <summary>The columns of a page: all of them.</summary>
        public string GetPagingColumns(PagingParameters pagingParameters)
        {
            return "*";
        }

        public string BuildPagingSql(PagingParameters pagingParameters)
        {
            // Each rule throws on the first failure; page numbers count from 1.
            if (string.IsNullOrEmpty(pagingParameters.TableName))
                throw new ArgumentException("TableName is required", "pagingParameters");
            if (pagingParameters.PageNumber <= 0)
                throw new ArgumentException("PageNumber must be > 0", "pagingParameters");
            if (pagingParameters.PageSize <= 0)
                throw new ArgumentException("PageSize must be > 0", "pagingParameters");
            if (string.IsNullOrEmpty(pagingParameters.OrderByClause) && string.IsNullOrEmpty(pagingParameters.PrimaryKeyName))
                throw new ArgumentException("PrimaryKeyName is required if OrderByClause is not set", "pagingParameters");
            var sql = new StringBuilder();
            sql.AppendFormat("SELECT {0}\r\nFROM {1}\r\n", GetPagingColumns(pagingParameters), pagingParameters.TableName);
            // The where clause is inserted as given, so it must carry its own WHERE keyword.
            if (!string.IsNullOrEmpty(pagingParameters.WhereClause))
                sql.AppendLine(pagingParameters.WhereClause);
            // OFFSET needs an ORDER BY; a given clause is used as it is, otherwise the primary key
            // orders the rows.
            sql.AppendLine(string.IsNullOrEmpty(pagingParameters.OrderByClause) ? "ORDER BY " + pagingParameters.PrimaryKeyName : pagingParameters.OrderByClause);
            // Rows skipped are (page - 1) * size, so page 3 with size 20 gives OFFSET 40 ROWS
            // FETCH NEXT 20 ROWS ONLY.
            sql.AppendFormat("OFFSET {0} ROWS FETCH NEXT {1} ROWS ONLY", (pagingParameters.PageNumber - 1) * pagingParameters.PageSize, pagingParameters.PageSize);
            return sql.ToString();
        }
    }
}

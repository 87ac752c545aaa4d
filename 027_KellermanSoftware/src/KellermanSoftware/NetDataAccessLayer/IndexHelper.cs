/*
 * Builds CREATE INDEX statements from an Index description and reads a table's existing indexes
 * back into Index objects through ADO.NET schema collections. Every name in the generated SQL goes
 * through the provider's Wrap, and reading an index takes one "Indexes" query for the table plus
 * one "IndexColumns" query per index found.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer
{
    /// <summary>
    /// Index SQL and index reading shared by the providers.
    /// </summary>
    internal static class IndexHelper
    {
        /// <summary>CREATE [UNIQUE] INDEX name ON table (col, col DESC, ...) [WHERE ...], without a closing semicolon (callers wrap it in batches).</summary>
        public static string GetDefaultIndexSql(IDatabaseProvider provider, string tableName, Index index)
        {
            var sb = new StringBuilder();
            // The UNIQUE keyword is added only for unique indexes, and the index and table names
            // are passed through provider.Wrap.
            sb.AppendFormat("CREATE {0}INDEX {1} ON {2} (", index.IsUnique ? "UNIQUE " : string.Empty, provider.Wrap(index.IndexName), provider.Wrap(tableName));
            // Column order follows IndexColumns; a descending column gets " DESC" and an ascending
            // one gets nothing.
            sb.Append(string.Join(", ", index.IndexColumns.Select(o => provider.Wrap(o.ColumnName) + (o.IsAscending ? string.Empty : " DESC"))));
            sb.Append(")");
            if (!string.IsNullOrEmpty(index.WhereClause))
            {
                string where = index.WhereClause.Trim();
                // The filter is trimmed first. "Active = 1" becomes " WHERE Active = 1", and text
                // that already starts with WHERE, in any case, is appended as it is.
                sb.Append(where.StartsWith("WHERE", StringComparison.OrdinalIgnoreCase) ? " " + where : " WHERE " + where);
            }
            return sb.ToString();
        }

        /// <summary>The indexes of a table from the driver's "Indexes" and "IndexColumns" schema collections.</summary>
        public static List<Index> GetIndexesForTable(IDbConnection connection, string tableName)
        {
            var result = new List<Index>();
            var dbConnection = (DbConnection)connection;
            // Only the third restriction value, the table name, is set. The null entries do not
            // restrict.
            DataTable indexes = dbConnection.GetSchema("Indexes", new string[] { null, null, tableName, null });
            foreach (DataRow row in indexes.Rows)
            {
                // Primary key indexes are skipped only when the driver's collection has a
                // PRIMARY_KEY column. Comparing lowercase text accepts either a boolean or a
                // string cell.
                if (indexes.Columns.Contains("PRIMARY_KEY") && row["PRIMARY_KEY"].ToString().ToLower() == "true")
                    continue;
                var index = new Index { IndexName = row["INDEX_NAME"].ToString() };
                if (indexes.Columns.Contains("UNIQUE"))
                    index.IsUnique = row["UNIQUE"].ToString().ToLower() == "true";
                DataTable columns = dbConnection.GetSchema("IndexColumns", new string[] { null, null, tableName, index.IndexName });
                foreach (DataRow columnRow in columns.Rows)
                {
                    var column = new IndexColumn { ColumnName = columnRow["COLUMN_NAME"].ToString() };
                    if (columns.Columns.Contains("SORT_MODE"))
                        column.IsAscending = !columnRow["SORT_MODE"].ToString().StartsWith("DESC", StringComparison.OrdinalIgnoreCase);
                    index.IndexColumns.Add(column);
                }
                result.Add(index);
            }
            return result;
        }
    }
}

/*
 * Finds rows in other tables that refer to the rows a user picked in one search result, guessing
 * the linking column from naming conventions. SearchChildTables first turns the picked row indexes
 * into primary-key values, then walks every table except the picked one and queries each table
 * that has a matching column, using an IN list of those values. Progress, cancellation and results
 * all go through the shared SearchLogic and the SearchParms object, which carries the selection,
 * the database connection and the running totals.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

using KellermanSoftware.NetDataAccessLayer;

using KellermanSoftware.DatabaseSearcher.Entities;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    class LoadChildrenLogic
    {
        private SearchLogic _searchLogic;

        public LoadChildrenLogic(SearchLogic searchLogic)
        {
            _searchLogic = searchLogic;
        }

        public void SearchChildTables(SearchParms parms)
        {
            // This must come first, because every child query's IN list reads SelectedPrimaryKeys.
            // It throws here, before any table is touched, when the selected table has no primary
            // key.
            parms.SelectedPrimaryKeys = GetSelectedPrimaryKeys(parms);

            int count = 0;
            foreach (Table table in parms.Tables)
            {
                if (parms.Cancelled)
                {
                    parms.ProcessLog.AppendLine("The database search was cancelled.");
                    return;
                }

                count++;
                _searchLogic.UpdateStatus(parms, "Searching Table: " + parms.Database + "." + table.TableName);
                // The count includes every table, even the selected one skipped just below. For
                // example, the 3rd of 8 tables gives 3/8*100 = 37.5, truncated to 37.
                int percent = (int)((decimal)(count) / parms.Tables.Count * 100);
                _searchLogic.UpdateProgress(parms, percent);

                if (table.TableName == parms.SelectedTable.TableName)
                {
                    continue;
                }

                // A null result means no column follows the naming pattern, so the table is not
                // queried.
                Field foreignKey = GetForeignKey(parms, table);
                if (foreignKey != null)
                {
                    SearchChildTable(parms, table, foreignKey);
                }
            }
        }

        private List<string> GetSelectedPrimaryKeys(SearchParms parms)
        {
            var primaryKeys = new List<string>();
            var index = GetPrimaryKeyColumnIndex(parms.SelectedTable, parms.SelectedSearchResult);

            foreach (int selectedRow in parms.SelectedRows)
            {
                // Rows are read by their position in the result's DataTable, and each key is kept
                // as text; how it is quoted later depends on the child column's type.
                primaryKeys.Add(parms.SelectedSearchResult.TableResult.Rows[selectedRow][index].ToString());
            }

            return primaryKeys;
        }

        private int GetPrimaryKeyColumnIndex(Table table, SearchResult searchResult)
        {
            if (table.PrimaryKey == null)
            {
                throw new ApplicationException(
                    $"There is no primary key defined for the table {table.TableName}. Cannot perform operation.");
            }

            for (int index = 0; index < searchResult.TableResult.Columns.Count; index++)
            {
                // Names are compared case-insensitively, so a result column CustomerID matches a
                // key named customerid.
                if (searchResult.TableResult.Columns[index].ColumnName.ToLower() == table.PrimaryKey.ColumnName.ToLower())
                {
                    return index;
                }
            }

            // This is reached when the result's columns do not include the key, for example when
            // the search returned a subset of columns.
            throw new ApplicationException($"Cannot find DataGridView ColumnName of {table.PrimaryKey.ColumnName}");

        }

        private string BuildChildTableSql(SearchParms parms, Table table, Field foreignKey)
        {
            var builder = new StringBuilder();

            //top 1 or rownum=1
            builder.Append("select");
            // TopRows limits the rows only when the provider implements ITopProvider; any other
            // provider gets the query without a limit.
            if (parms.TopRows.HasValue && parms.TopRows > 0)
            {
                if (parms.Db.Provider is ITopProvider top)
                {
                    builder.Append(" ");
                    builder.Append(top.GetTopClause(parms.TopRows.Value));
                }
            }

            builder.AppendLine(" * ");
            builder.Append("from " + table.GetFullTableName((parms.Db.Provider)));

            //dirty read if applicable
            if (!string.IsNullOrEmpty(parms.Db.Provider.DirtyReadClause))
            {
                builder.Append(" " + parms.Db.Provider.DirtyReadClause + " ");
            }
            builder.AppendLine();

            string whereIn = SelectedPrimaryKeysToString(parms, foreignKey);
            // For example, keys 5 and 9 on an integer column give WHERE followed by the wrapped
            // column name and in (5, 9).
            builder.AppendFormat("WHERE " + parms.Db.Provider.Wrap(foreignKey.ColumnName) + " in (" + whereIn + ")");

            return builder.ToString();
        }

        private string SelectedPrimaryKeysToString(SearchParms parms, Field foreignKey)
        {
            string inClause = string.Empty;

            for (int index = 0; index < parms.SelectedPrimaryKeys.Count; index++)
            {
                // Text and Guid columns get quoted values with each apostrophe doubled, so O'Neil
                // becomes 'O''Neil'. Any other type is inserted as its raw text, so keys 5 and 9
                // give 5, 9.
                if (foreignKey.DatabaseType == DbType.AnsiString ||
                    foreignKey.DatabaseType == DbType.AnsiStringFixedLength ||
                    foreignKey.DatabaseType == DbType.Guid ||
                    foreignKey.DatabaseType == DbType.String ||
                    foreignKey.DatabaseType == DbType.StringFixedLength
                    )
                {
                    inClause += "'" + parms.SelectedPrimaryKeys[index].Replace("'", "''") + "'";
                }
                else
                {
                    inClause += parms.SelectedPrimaryKeys[index];
                }

                // A separator goes after every value but the last, and no selected keys give an
                // empty string.
                if (index < parms.SelectedPrimaryKeys.Count - 1)
                {
                    inClause += ", ";
                }
            }

            return inClause;
        }

        private void SearchChildTable(SearchParms parms, Table table, Field foreignKey)
        {
            string sql = BuildChildTableSql(parms, table, foreignKey);

            try
            {
                // Counting first lets the loop skip empty tables and, when IgnoreMaxRows is above
                // zero, tables larger than that limit. For example, with IgnoreMaxRows at 1000, a
                // 5000-row table is never queried. Only tables that pass this check add to
                // TotalRecords.
                long rows = parms.Db.CountRecordsInTable(table.TableName);

                if (rows == 0 || (
                    parms.IgnoreMaxRows.HasValue && parms.IgnoreMaxRows.Value != 0 &&
                    rows > parms.IgnoreMaxRows.Value))
                {
                    return;
                }

                 parms.TotalRecords += rows;
            }
            catch (Exception)
            {
                // Any failure while counting skips the table without stopping the rest of the
                // walk.
                return;
            }

            try
            {
                DataTable dt = parms.Db.GetDataTable(sql);

                if (dt.Rows.Count > 0)
                {
                    // Only tables that return rows become results.
                    _searchLogic.AddResult(parms, table, dt, sql);
                }
            }
            catch (SqlException ex)
            {
                // Timeout is matched case-sensitively, while the two name errors are matched on
                // lower-cased text. Each of these is recorded as a special result and the walk
                // goes on; any other SqlException ends the search.
                if (ex.Message.Contains("Timeout"))
                {
                    _searchLogic.AddTimeoutResult(parms, table, sql);
                    return;
                }

                if (ex.Message.ToLower().Contains("invalid column name"))
                {
                    _searchLogic.AddInvalidColumnNameResult(parms, table, ex, sql);
                    return;
                }

                if (ex.Message.ToLower().Contains("invalid object name"))
                {
                    _searchLogic.AddInvalidTableNameResult(parms, table, ex, sql);
                    return;
                }

                throw;
            }
        }

        private Field GetForeignKey(SearchParms parms, Table currentTable)
        {
            // The candidates come from the selected table's plural and singular names, each with
            // and without an underscore, for id and for guid. For example, Orders with Singular
            // Order yields ordersid, orderid, orders_id, order_guid and so on.
            var keyNames = new List<string>()
            {
                parms.SelectedTable.TableName.ToLower() + "id",
                parms.SelectedTable.TableName.ToLower() + "guid",
                parms.SelectedTable.Singular.ToLower() + "id",
                parms.SelectedTable.Singular.ToLower() + "guid",
                parms.SelectedTable.TableName.ToLower() + "_id",
                parms.SelectedTable.TableName.ToLower() + "_guid",
                parms.SelectedTable.Singular.ToLower() + "_id",
                parms.SelectedTable.Singular.ToLower() + "_guid",
            };

            // The first field of the current table whose lower-cased name is in the list wins; no
            // declared schema relation is consulted.
            return currentTable.Fields.FirstOrDefault(o => keyNames.Contains(o.ColumnName.ToLower()));
        }

    }
}

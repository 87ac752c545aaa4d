/*
 * Finds the parent rows that the user's selected rows point to, following each foreign-key column
 * declared on the selected table. SearchParents walks the selected table's fields and, for each
 * parent table not yet seen, builds one query. That query's IN list holds the distinct values of
 * the column in the selected rows, matched against the parent's primary key. Status, progress and
 * results go through the shared SearchLogic, and known SQL failures become recorded results
 * instead of ending the search.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Text;

using KellermanSoftware.NetDataAccessLayer;

using KellermanSoftware.DatabaseSearcher.Entities;

namespace KellermanSoftware.DatabaseSearcher.Logic
{
    class LoadParentLogic
    {
        private SearchLogic _searchLogic;

        public LoadParentLogic(SearchLogic searchLogic)
        {
            _searchLogic = searchLogic;
        }

        public void SearchParents(SearchParms parms)
        {
            // This holds the parent tables already queried, so when two columns point at the same
            // table only the first column is followed.
            List<string> parentTables = new List<string>();
            int count = 0;

            foreach (Field field in parms.SelectedTable.Fields)
            {
                if (parms.Cancelled)
                {
                    parms.ProcessLog.AppendLine("The database search was cancelled.");
                    return;
                }

                // Every field is counted, skipped ones too, so progress reflects the position
                // among all fields; field 4 of 10 gives 40.
                count++;
                if (field.IsPrimaryKey || field.ForeignKeyTable == null || parentTables.Contains(field.ForeignKeyTable.TableName))
                {
                    continue;
                }

                _searchLogic.UpdateStatus(parms, "Searching Table: " + parms.Database + "." + field.ForeignKeyTable.TableName);
                int percent = (int)((decimal)(count) / parms.SelectedTable.Fields.Count * 100);
                _searchLogic.UpdateProgress(parms, percent);

                SearchParentTable(parms, field);
                parentTables.Add(field.ForeignKeyTable.TableName);
            }
        }

        private void SearchParentTable(SearchParms parms, Field field)
        {
            string sql = BuildParentTableSql(parms, field);

            try
            {
                DataTable dt = parms.Db.GetDataTable(sql);
                if (dt.Rows.Count > 0)
                {
                    _searchLogic.AddResult(parms, field.ForeignKeyTable, dt, sql);
                }
            }
            catch (SqlException ex)
            {
                if (ex.Message.Contains("Timeout"))
                {
                    _searchLogic.AddTimeoutResult(parms, field.ForeignKeyTable, sql);
                    return;
                }

                if (ex.Message.ToLower().Contains("invalid column name"))
                {
                    _searchLogic.AddInvalidColumnNameResult(parms, field.ForeignKeyTable, ex, sql);
                    return;
                }

                if (ex.Message.ToLower().Contains("invalid object name"))
                {
                    _searchLogic.AddInvalidTableNameResult(parms, field.ForeignKeyTable, ex, sql);
                    return;
                }

                throw;
            }
        }

        private string BuildParentTableSql(SearchParms parms, Field field)
        {
            var builder = new StringBuilder();

            //top 1 or rownum=1
            builder.Append("select");
            if (parms.TopRows.HasValue && parms.TopRows > 0)
            {
                if (parms.Db.Provider is ITopProvider top)
                {
                    builder.Append(" ");
                    builder.Append(top.GetTopClause(parms.TopRows.Value));
                }
            }

            builder.AppendLine(" * ");
            builder.Append("from " + field.ForeignKeyTable.GetFullTableName(parms.Db.Provider));

            //dirty read if applicable
            if (!string.IsNullOrEmpty(parms.Db.Provider.DirtyReadClause))
            {
                builder.Append(" " + parms.Db.Provider.DirtyReadClause + " ");
            }

            builder.AppendLine();
            string foreignKeys = GetForeignKeys(parms, field);
            // The selected values are matched against the parent table's primary key column,
            // wrapped by the provider.
            builder.AppendFormat("WHERE " + parms.Db.Provider.Wrap(field.ForeignKeyTable.PrimaryKey.ColumnName) + " in (" + foreignKeys + ")");

            return builder.ToString();
        }

        private string GetForeignKeys(SearchParms parms, Field field)
        {
            // Values are deduplicated by their text form, so selected values 7, 7 and 12 give
            // 7,12.
            var keys = new HashSet<string>();
            int columnIndex = GetForeignKeyColumn(parms, field);

            string foreignKeys = string.Empty;
            foreach (int selectedRow in parms.SelectedRows)
            {
                string result = parms.SelectedSearchResult.TableResult.Rows[selectedRow][columnIndex].ToString();
                if (!keys.Contains(result))
                {
                    keys.Add(result);
                    object value = parms.SelectedSearchResult.TableResult.Rows[selectedRow][columnIndex];
                    // Quoting follows the value's runtime type, not a declared column type.
                    // Strings and Guids are quoted with apostrophes doubled, DateTimes use a fixed
                    // invariant-culture format down to milliseconds, DBNull becomes null, and
                    // anything else is inserted as its text.
                    if (value is string || value is Guid)
                    {
                        foreignKeys += "'" + result.Replace("'", "''") + "'";
                    }
                    else if (value is DateTime dateValue)
                    {
                        foreignKeys += "'" + dateValue.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture) + "'";
                    }
                    else if (value == null || value is DBNull)
                    {
                        foreignKeys += "null";
                    }
                    else
                    {
                        foreignKeys += result;
                    }                    

                    foreignKeys += ",";
                }
            }

            // Every value was followed by a comma, so the last one is trimmed here; no selected
            // rows give an empty string.
            return foreignKeys.TrimEnd(',');
        }


        private int GetForeignKeyColumn(SearchParms parms, Field field)
        {
            for (int index = 0; index < parms.SelectedSearchResult.TableResult.Columns.Count; index++)
            {
                // This is an exact, case-sensitive name match, unlike the case-insensitive match
                // used for child tables. The method returns -1 when no column has the field's
                // name.
                if (parms.SelectedSearchResult.TableResult.Columns[index].ColumnName == field.ColumnName)
                {
                    return index;
                }
            }

            return -1;
        }
    }
}

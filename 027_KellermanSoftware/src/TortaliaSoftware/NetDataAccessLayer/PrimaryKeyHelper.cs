using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.Common;

namespace TortaliaSoftware.NetDataAccessLayer
{
    public static class PrimaryKeyHelper
    {
        /// <summary>
        /// Set the primary key based on the GetSchema
        /// </summary>
        /// <param name="table"></param>
        /// <param name="primaryKeyColumns"></param>
        public static void SetPrimaryKeyBySchema(Table table, List<string> primaryKeyColumns)
        {
            // Several key columns mark each matching field as composite and never set
            // IsPrimaryKey; a single column sets IsPrimaryKey instead. An empty list changes
            // nothing.
            if (primaryKeyColumns.Count > 1)
            {
                // Multiple primary keys
                foreach (var tableField in table.Fields)
                {
                    // Names are compared ignoring case, since schema casing may differ from the
                    // mapping.
                    if (primaryKeyColumns.Any(o => o.ToLower() == tableField.ColumnName.ToLower()))
                    {
                        tableField.IsCompositeKey = true;
                    }
                }
            }
            else if (primaryKeyColumns.Count == 1)
            {
                //Single primary key
                var field = table.Fields.First(
                    o => o.ColumnName.ToLower() == primaryKeyColumns.First().ToLower());
                // First throws if the key column is not among the table's fields.
                field.IsPrimaryKey = true;
            }
        }

        /// <summary>
        /// Gets the primary key columns for a connection and table
        /// </summary>
        /// <param name="connection"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public static List<string> GetPrimaryKeyColumnsForTable(IDbConnection connection, string tableName)
        {
            List<string> primaryKeyColumns = new List<string>();
            // Restrictions are catalog, schema, table, index; only the table is filtered here.
            var indexes = ((DbConnection)connection).GetSchema("Indexes", new string[] { null, null, tableName, null });

            foreach (DataRow indexRow in indexes.Rows)
            {
                // The flag is compared as text ignoring case so both boolean and string column
                // values work.
                if (indexRow["PRIMARY_KEY"].ToString().ToLower() != "true")
                {
                    continue;
                }

                string indexName = indexRow["INDEX_NAME"].ToString();

                // Indexes named with the FK_ prefix are skipped even when flagged as primary keys.
                if (indexName.StartsWith("FK_"))
                {
                    continue;
                }

                // Columns are fetched by schema, table and index name, so same-named indexes on
                // other tables do not add their columns.
                string tableSchema = indexRow.Table.Columns.Contains("TABLE_SCHEMA")
                    ? indexRow["TABLE_SCHEMA"].ToString() : null;
                if (string.IsNullOrEmpty(tableSchema))
                {
                    tableSchema = null;
                }
                var indexColumns = ((DbConnection)connection).GetSchema("IndexColumns",
                        new string[] { null, tableSchema, tableName, indexName });

                foreach (DataRow indexColumnRow in indexColumns.Rows)
                {
                    //Multiple columns in the index means a composite key
                    primaryKeyColumns.Add(indexColumnRow["COLUMN_NAME"].ToString());
                }

            }

            return primaryKeyColumns;
        }
    }
}

/*
 * Builds Access DDL and SQL on top of the OLE DB provider. It overrides name quoting, the type
 * mapping and table creation, and adds identity reads and row limits. Every column definition goes
 * through Wrap and GetDatabaseTypeForDbType. GetCreateTableSqlWithPrimaryKey combines those with
 * the base class's field and foreign-key writers to produce a single statement. GetIdentity
 * depends on running on the connection that just inserted the row.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace TortaliaSoftware.NetDataAccessLayer.Providers
{
    /// <summary>
    /// Microsoft Access files through OLE DB (Jet/ACE). Names are wrapped in brackets, identity
    /// keys are COUNTER columns read back with @@IDENTITY, and rows are limited with TOP.
    /// </summary>
    public class MsAccessProvider : OleDbProvider, IIdentity, ITopProvider
    {
        public override string FriendlyProviderName
        {
            get { return "MsAccess"; }
        }

        public override bool IsFileBasedDatabase
        {
            get { return true; }
        }

        public override string Wrap(string tableNameOrFieldName)
        {
            // Null, empty or already-bracketed names are returned unchanged, so wrapping a name
            // twice does not double the brackets.
            if (string.IsNullOrEmpty(tableNameOrFieldName) || tableNameOrFieldName.Contains("["))
                return tableNameOrFieldName;
            return "[" + tableNameOrFieldName + "]";
        }

        public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText)
        {
            // A null dbType matches no case and falls through to the throw below.
            switch (dbType)
            {
                case DbType.Byte: return "BYTE";
                case DbType.Int16: return "SHORT";
                case DbType.Int32: return "LONG";
                // Int64 shares DECIMAL with Decimal, so a round trip through this mapping cannot
                // tell the two apart.
                case DbType.Int64: return "DECIMAL";
                case DbType.Boolean: return "YESNO";
                case DbType.Currency: return "CURRENCY";
                case DbType.Decimal: return "DECIMAL";
                case DbType.Double: return "DOUBLE";
                case DbType.Single: return "SINGLE";
                case DbType.AnsiString:
                case DbType.String:
                case DbType.AnsiStringFixedLength:
                case DbType.StringFixedLength:
                    // All four string kinds map to the same types, so fixed-length strings are not
                    // marked as such.
                    return isLongText ? "MEMO" : "TEXT";
                case DbType.Binary: return "LONGBINARY";
                case DbType.Date:
                case DbType.DateTime: return "DATETIME";
                case DbType.Guid: return "GUID";
            }
            throw new NotSupportedException(string.Format("DbType {0} is not supported by this provider.", dbType));
        }

        public override string GetColumnDefinitionSql(Field column, bool outputNullClause)
        {
            var sb = new StringBuilder();
            sb.AppendFormat("{0} {1}", Wrap(column.ColumnName), GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));
            // Only variable String and AnsiString columns get a length, capped at 255: a Length of
            // 1000 gives TEXT(255), while a long text becomes MEMO with no length.
            if (column.Length != null && !column.IsLongText && (column.DatabaseType == DbType.String || column.DatabaseType == DbType.AnsiString))
                sb.AppendFormat("({0})", Math.Min(column.Length.Value, 255));
            if (outputNullClause && (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey))
                sb.Append(" NOT NULL");
            return sb.ToString();
        }

        public override List<string> GetCreateTableSqlWithPrimaryKey(Table table)
        {
            Field primaryKey = table.PrimaryKey;
            var sb = new StringBuilder();
            sb.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
            // Only Identity keys become COUNTER. A Sequence key goes through the ordinary column
            // definition instead.
            if (primaryKey.KeyType == PrimaryKeyType.Identity)
                sb.AppendFormat("{0} COUNTER PRIMARY KEY", Wrap(primaryKey.ColumnName));
            else
                sb.AppendFormat("{0} PRIMARY KEY", GetColumnDefinitionSql(primaryKey, true));
            if (table.Fields.Any(o => o.ColumnName != primaryKey.ColumnName))
                sb.AppendLine(",");
            AddOtherFieldsThanPrimaryKey(sb, table);
            // Unlike the SQLite provider, only foreign-key constraints are added here.
            AddForeignKeyConstraints(sb, table);
            // The statement ends without a semicolon.
            sb.Append(")");
            return new List<string> { sb.ToString() };
        }

        public string GetIdentitySql(string tableName)
        {
            // @@IDENTITY holds the last counter value generated on the current connection, so
            // tableName is not used.
            return "SELECT @@IDENTITY";
        }

        public object GetIdentity(string tableName)
        {
            return ExecuteScalar(GetIdentitySql(tableName));
        }

        public string GetTopClause(long maxRecords)
        {
            // For example, 10 gives "TOP 10", which belongs right after SELECT.
            return string.Format("TOP {0}", maxRecords);
        }
    }
}

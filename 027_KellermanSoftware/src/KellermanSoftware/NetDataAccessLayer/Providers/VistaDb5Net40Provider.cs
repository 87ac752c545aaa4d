using KellermanSoftware.Common;
using KellermanSoftware.NetDataAccessLayer.Attributes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text;

namespace KellermanSoftware.NetDataAccessLayer.Providers {

	/// <summary>
	/// This class is used internally to access the VistaDB 5 database using the .NET 4.0 driver
	/// </summary>
	public class VistaDb5Net40Provider : BaseStoredProcedureProvider, IIdentity, ITopProvider, IPagingProvider, IIndexProvider {
		public VistaDb5Net40Provider()
			: base("VistaDB.5", "VistaDB.5.NET40", "VistaDB.Provider.VistaDBConnection", "VistaDB.Provider.VistaDBCommand") {
			ParameterPrefix = "@";
		}

		/// <summary>
		/// VistaDB does not have the NOLOCK hack 
		/// </summary>
		public override string DirtyReadClause {
			get {
				return string.Empty;
			}
		}

		/// <summary>
		/// Returns VistaDB
		/// </summary>
		public override string FriendlyProviderName {
			get { return "VistaDb"; }
		}

		/// <summary>
		/// Returns true 
		/// </summary>
		public override bool IsFileBasedDatabase {
			get {
				return true;
			}
		}

		/// <summary>
		/// Uses @ for the parameter prefix 
		/// </summary>
		public sealed override String ParameterPrefix { get; set; }

		/// <summary>
		/// Static database accessor 
		/// </summary>
		public override string DatabaseName {
			get {
				return GetDatabaseNameFromConnectionString();
			}
		}

		/// <summary>
		/// VistaDB does not have a server name
		/// </summary>
		/// <returns></returns>
		public override string GetServerNameFromConnectionString() {
			return null;
		}

		/// <summary>
		/// Must use built in function for TOP 
		/// </summary>
		/// <returns></returns>
		public string GetTopClause(long maxRecords) {
			// Worked example: 10 gives "TOP 10".
			return String.Format("TOP {0}", maxRecords);
		}

		/// <summary>
		/// Return VistaDB data types from DbType enumeration
		/// </summary>
		/// <param name="dbType"></param>
		/// <param name="isLongText">Indicates whether it is a long text string</param>
		/// <returns></returns>
		public override string GetDatabaseTypeForDbType(DbType? dbType, bool isLongText) {
			// A null dbType skips the switch and throws NotSupportedException, the same as any
			// unmapped DbType.
			if (dbType != null)
				switch (dbType.Value) {
					case DbType.Int64:
						return "BigInt";
					case DbType.Int32:
						return "Int";
					case DbType.Boolean:
						return "Bit";
					case DbType.AnsiStringFixedLength:
						return "Char";
					case DbType.DateTime:
						return "DateTime";
					case DbType.Date:
						return "SmallDateTime";
					case DbType.Currency:
					case DbType.Decimal:
						return "Decimal";
					case DbType.Single:
						return "Real";
					case DbType.Binary:
						return "Image";
					case DbType.StringFixedLength:
						return "NChar";
					case DbType.String:
						// isLongText only matters for the two variable-length string types; every
						// other type ignores it.
						return isLongText ? "NText" : "NVarChar";
					case DbType.AnsiString:
						return isLongText ? "TEXT" : "VarChar";
					case DbType.Double:
						return "Float";
					case DbType.Int16:
						return "SmallInt";
					case DbType.Guid:
						return "UniqueIdentifier";
					case DbType.Byte:
						return "TinyInt";
				}
			throw new NotSupportedException(String.Format("DbType {0} is not supported by this provider.", dbType));
		}

		/// <summary>
		/// Build a CREATE TABLE statement with an identity primary key
		/// </summary>
		/// <param name="table">The table you would like to create</param>
		public override List<string> GetCreateTableSqlWithPrimaryKey(Table table) {
			Field primaryKey1 = table.PrimaryKey;
			// Both Identity and Sequence keys become an IDENTITY(1, 1) column, since this provider
			// has no sequences.
			bool isAutoIncrement = primaryKey1.KeyType == PrimaryKeyType.Identity || primaryKey1.KeyType == PrimaryKeyType.Sequence;
			string columnDataType = GetDatabaseTypeForDbType(primaryKey1.DatabaseType, primaryKey1.IsLongText);
			string length = null;
			// Only variable-length string keys get a length. Worked example: a String key of
			// length 50 gives NVarChar(50).
			if (primaryKey1.DatabaseType == DbType.AnsiString || primaryKey1.DatabaseType == DbType.String) {
				length = String.Format("({0})", primaryKey1.Length ?? 255);
			}

			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("CREATE TABLE {0} ({1} {2}{3} NOT NULL ", table.GetFullTableName(this), primaryKey1.ColumnName, columnDataType, length);

			if (isAutoIncrement) {
				sb.Append("IDENTITY(1, 1) ");
			}
			sb.Append("PRIMARY KEY");

			// The comma is only written when other fields follow, so a table with just the key
			// stays valid SQL.
			if (table.Fields.Count > 1) {
				sb.AppendLine(",");
			}
			AddOtherFieldsThanPrimaryKey(sb, table);
			AddForeignKeyConstraints(sb, table);

			sb.AppendLine(");");

			return new List<string> { sb.ToString() };
		}

		/// <summary>
		/// Generate the SQL for the VistaDB database
		/// </summary>
		/// <param name="table"></param>
		/// <returns></returns>
		public override List<string> GetCreateTableSqlWithCompositeKey(Table table) {
			StringBuilder cmd = new StringBuilder();
			cmd.AppendFormat("CREATE TABLE {0} (", table.GetFullTableName(this));
			AddOtherFieldsThanPrimaryKey(cmd, table);
			AddConstraints(cmd, table);
			// This comma assumes at least one non-key field has been written before the PRIMARY
			// KEY constraint.
			cmd.AppendLine(",");

			// The constraint name uses the bare table name, not the full table name used in CREATE
			// TABLE.
			cmd.AppendFormat("CONSTRAINT [PK_{0}] ", table.TableName);
			cmd.AppendLine("PRIMARY KEY (");
			for (var i = 0; i < table.CompositeKeys.Count; i++) {
				cmd.AppendFormat("[{0}] ASC", table.CompositeKeys[i].ColumnName);
				// Every key column except the last is followed by a comma.
				if (i < table.CompositeKeys.Count - 1) {
					cmd.Append(",");
				}
				cmd.AppendLine();
			}
			cmd.AppendLine("))");

			return new List<string> { cmd.ToString() };
		}

		/// <summary>
		/// Generate the SQL to define a column 
		/// </summary>
		/// <param name="column"></param>
		/// <param name="outputNullClause"></param>
		/// <returns></returns>
		public override string GetColumnDefinitionSql(Field column, bool outputNullClause) {
			StringBuilder sb = new StringBuilder();

			// The type name is bracketed and the length follows it. Worked example: "Name
			// [NVarChar](50) NOT NULL".
			sb.AppendFormat("{0} [{1}]", column.ColumnName, GetDatabaseTypeForDbType(column.DatabaseType, column.IsLongText));

			if (column.Length != null) {
				sb.AppendFormat("({0})", column.Length);
			}

			if (outputNullClause) {
				// Primary and composite key columns are always written as NOT NULL, whatever
				// AllowDbNull says.
				if (!column.AllowDbNull || column.IsPrimaryKey || column.IsCompositeKey) {
					sb.Append(" NOT NULL");
				}
			}

			return sb.ToString();
		}

		/// <summary>
		/// VistaDB Drop table statement 
		/// </summary>
		/// <returns></returns>
		public override string GetDropTableSql(string tableName) {
			return "DROP TABLE " + tableName;
		}


		/// <summary>
		/// VistaDB Truncate statement 
		/// </summary>
		/// <returns></returns>
		public override string GetTruncateSql(string tableName) {
			return "TRUNCATE TABLE " + tableName;
		}

		/// <summary>
		/// Returns the current date of the database server
		/// </summary>
		public override DateTime GetDatabaseServerDate() {
			// The connection is opened before the scalar query runs.
			OpenConnection();

			return Util.cDate(ExecuteScalar("SELECT GETDATE()"));
		}

		/// <summary>
		/// Returns if a table exists 
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public override bool TableExists(string tableName) {
			// The name is inlined as a literal, so its quotes are doubled first.
			const string SQL = "select 1 from [database schema] where typeid = 1 and name='{0}'";
			string sql = String.Format(SQL, EscapeLiteral(tableName));
			object result = ExecuteScalar(sql);

			// ExecuteScalar gives null when no row matches, so both null and DBNull count as "not
			// found".
			return result != null && result != DBNull.Value;
		}

		/// <summary>
		/// Does the stored procedure exists 
		/// </summary>
		/// <param name="storedProcedureName"></param>
		/// <returns></returns>
		public override bool StoredProcedureExists(string storedProcedureName) {
			const string SQL = "select 1 from [database schema] where typeid = 14 and name='{0}'";
			string sql = String.Format(SQL, EscapeLiteral(storedProcedureName));
			object result = ExecuteScalar(sql);

			return result != null && result != DBNull.Value;
		}

		/// <summary>
		/// Gets all databases  
		/// </summary>
		/// <returns></returns>
		public override List<string> GetDatabases() {
			// Always empty, since a single file holds exactly one database.
			return new List<string>();
		}

		/// <summary>
		/// Returns an SQL statement to retrieve the last key inserted 
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public string GetIdentitySql(string tableName) {
			// The table name is ignored. The statement returns the last identity value generated
			// on this connection.
			return "SELECT @@IDENTITY";
		}

		/// <summary>
		/// Gets the last key identity assigned for VistaDB 
		/// </summary>
		/// <param name="tableName">Name of the table we are inserting into </param>
		/// <returns></returns>
		public object GetIdentity(string tableName) {
			// This must run on the same connection as the insert, or the identity value will not
			// belong to it.
			return ExecuteScalar(GetIdentitySql(tableName));
		}

		/// <summary>
		/// Gets a list of tables in the database 
		/// </summary>
		/// <returns></returns>
		public override List<Table> GetDatabaseTables() {
			// The connection must be open before GetSchema is called on it below.
			OpenConnection();

			List<Table> tables = new List<Table>();
			string sql = "select * from [database schema] where typeid = 1";

			DataTable dataTable = new DataTable();
			FillDataTable(dataTable, sql);
			foreach (DataRow dbRow in dataTable.Rows) {
				Table table = new Table();
				table.TableName = dbRow["name"].ToString().Trim();
				tables.Add(table);
			}

			// Column metadata comes from the connection's COLUMNS schema collection, which is
			// separate from the schema table query above.
			DataTable dataTypes = ((DbConnection)Connection).GetSchema("COLUMNS");
			foreach (DataRow dbRow in dataTypes.Rows) {
				foreach (Table table in tables) {
					// The match is an exact, case-sensitive string comparison against the trimmed
					// name read from the schema query.
					if (table.TableName == dbRow["TABLE_NAME"].ToString()) {
						Field row = new Field();
						row.ColumnName = Util.cStr(dbRow["COLUMN_NAME"]);
						row.AllowDbNull = Util.cBool(dbRow["IS_NULLABLE"]);
						row.Caption = Util.cStr(dbRow["COLUMN_CAPTION"]);
						row.DatabaseType = GetDbType(table.TableName, row.ColumnName, Util.cStr(dbRow["DATA_TYPE"]));
						row.FieldType = GetFieldType(table.TableName, row.ColumnName, Util.cStr(dbRow["DATA_TYPE"]), row.AllowDbNull);
						row.ProviderDataType = Util.cStr(dbRow["DATA_TYPE"]);

						string defaultVal = Util.cStr(dbRow["COLUMN_DEFAULT"]);
						// An empty default is left unset rather than stored as an empty string.
						if (!String.IsNullOrEmpty(defaultVal)) {
							row.DefaultValue = defaultVal;
						}

						if (row.FieldType == typeof(string)) {
							row.Length = Util.cInt(dbRow["CHARACTER_MAXIMUM_LENGTH"]);
							// A maximum length of zero or less is stored as int.MaxValue, so
							// string columns always end up with a positive length.
							if (row.Length <= 0) {
								//This means NText or NVarChar(Max)
								row.Length = int.MaxValue;
							}
						}
						row.IsPrimaryKey = Util.cBool(dbRow["PRIMARY_KEY"]);

						table.Fields.Add(row);
						// A schema row is attached to the first table whose name matches, and
						// never to more than one table.
						break;
					}
				}
			}

			// Composite keys must be marked before MarkPrimaryKeys runs. A table with more than
			// one key column has IsPrimaryKey cleared on those fields first.
			MarkCompositeKeysAsCompositeKeys(tables);
			MarkPrimaryKeys(tables);

			//Requires metadata for all tables first
			MarkForeignKeys(tables);

			return tables;
		}

		/// <summary>
		/// If more than one primary key is found then they are composite 
		/// </summary>
		private static void MarkCompositeKeysAsCompositeKeys(List<Table> tables) {
			foreach (Table table in tables) {
				// A single key column stays a primary key. Two or more key columns all become
				// composite keys and lose their primary key flag.
				int keyCount = table.Fields.Count(o => o.IsPrimaryKey);
				if (keyCount > 1) {
					foreach (Field row in table.Fields) {
						if (row.IsPrimaryKey) {
							row.IsCompositeKey = true;
							row.IsPrimaryKey = false;
						}
					}
				}
			}
		}

		/// <summary>
		/// Returns true if this database already exists
		/// </summary>
		public override bool DatabaseExists(string filePath) {
			return File.Exists(filePath);
		}

		/// <summary>
		/// Create a new database file
		/// </summary>
		public override void CreateDatabase(string filePath) {
			string dir = Path.GetDirectoryName(filePath);

			// A missing parent folder is created first, so the file can be placed under a new
			// directory. An empty result means a bare file name with no folder part, which is left
			// as is.
			if (!String.IsNullOrEmpty(dir) && !Directory.Exists(dir)) {
				Directory.CreateDirectory(dir);
			}

			using (IDbConnection connection = CreateConnection()) {
				using (IDbCommand cmd = connection.CreateCommand()) {
					// Identifiers and literals cannot be bound as parameters in this statement, so
					// the path is quoted with its single quotes doubled.
					cmd.CommandText = String.Format("CREATE DATABASE '{0}', PAGE SIZE 4, LCID 1033, CASE SENSITIVE FALSE;", EscapeLiteral(filePath));
					cmd.ExecuteNonQuery();
				}
				// The connection is closed explicitly before the using block disposes it.
				connection.Close();
			}
		}

		/// <summary>
		/// Unsupported command 
		/// </summary>
		public override void ChangeDatabase(string databaseName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Maps a VistaDB type to a DbType 
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="fieldName"></param>
		/// <param name="typeString"></param>
		/// <returns></returns>
		public override DbType GetDbType(string tableName, string fieldName, string typeString) {
			// Matching ignores case. An unknown type name throws, and a null name fails on
			// ToLower.
			typeString = typeString.ToLower();

			switch (typeString) {
				case "bit":
					return DbType.Boolean;
				case "varchar":
				case "text":
					return DbType.AnsiString;
				case "char":
					return DbType.AnsiStringFixedLength;
				case "ntext":
				case "nvarchar":
					return DbType.String;
				case "nchar":
					return DbType.StringFixedLength;
				case "datetime":
					return DbType.DateTime;
				case "smalldatetime":
					return DbType.Date;
				case "decimal":
				case "money":
				case "smallmoney":
					return DbType.Decimal;
				case "float":
					return DbType.Double;
				case "real":
					return DbType.Single;
				case "image":
				case "varbinary":
					return DbType.Binary;
				case "smallint":
				case "tinyint":
					return DbType.Int16;
				case "int":
					return DbType.Int32;
				case "bigint":
				case "timestamp":
					return DbType.Int64;
				case "uniqueidentifier":
					return DbType.Guid;
				default:
					throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
			}
		}

		/// <summary>
		/// Maps a VistaDB type to a .NET type 
		/// </summary>
		/// <param name="tableName"></param>
		/// <param name="fieldName"></param>
		/// <param name="typeString">The string representation of  the VistaDB data type</param>
		/// <param name="nullable">Is the field nullable</param>
		/// <returns></returns>
		public override Type GetFieldType(string tableName, string fieldName, string typeString, bool nullable) {
			// Nullable only changes the result for value types. String and byte array types come
			// back the same either way.
			typeString = typeString.ToLower();

			switch (typeString) {
				case "smallint":
					return nullable ? typeof(short?) : typeof(short);
				case "int":
					return nullable ? typeof(int?) : typeof(int);
				case "bigint":
				case "timestamp":
					return nullable ? typeof(long?) : typeof(long);
				case "bit":
					return nullable ? typeof(bool?) : typeof(bool);
				case "char":
				case "nchar":
				case "ntext":
				case "nvarchar":
				case "text":
				case "varchar":
					return typeof(string);
				case "datetime":
				case "smalldatetime":
					return nullable ? typeof(DateTime?) : typeof(DateTime);
				case "decimal":
				case "money":
				case "smallmoney":
					return nullable ? typeof(decimal?) : typeof(decimal);
				case "float":
				case "real":
					return nullable ? typeof(double?) : typeof(double);
				case "tinyint":
					return nullable ? typeof(byte?) : typeof(byte);
				case "image":
				case "varbinary":
					return typeof(byte[]);
				case "uniqueidentifier":
					return nullable ? typeof(Guid?) : typeof(Guid);
			}
			throw new Exception(String.Format("Unknown Column Type {0} for field {1} in table {2}", typeString, fieldName, tableName));
		}

		/// <summary>
		/// Get all foreign key constraints in the database 
		/// </summary>
		public override List<ForeignKeyConstraint> GetAllForeignKeyConstraints() {
			List<ForeignKeyConstraint> constraints = new List<ForeignKeyConstraint>();

			List<Dictionary<string, object>> relationships = GetRelationships();
			foreach (var relationship in relationships) {
				ForeignKeyConstraint constraint = new ForeignKeyConstraint();
				constraint.ConstraintName = relationship["ConstraintName"].ToString().Trim();
				constraint.ColumnName = relationship["ColumnName"].ToString().Trim();
				// Each id lookup throws a SqlException when no matching schema row exists, so one
				// bad relationship stops the whole list.
				constraint.TableName = GetConstraintTableName(Convert.ToInt32(relationship["TableId"])).Trim();
				constraint.ParentTableName = GetConstraintTableName(Convert.ToInt32(relationship["ParentTableId"])).Trim();
				// The parent column is looked up by the parent table id alone. If that lookup
				// finds no row, it throws, and so does the whole constraint listing.
				constraint.ParentColumnName = GetConstraintParentColumn(Convert.ToInt32(relationship["ParentTableId"])).Trim();

				FillConstraintActions(constraint, Convert.ToInt32(relationship["Actions"]));

				constraints.Add(constraint);
			}

			return constraints;
		}

		private void FillConstraintActions(ForeignKeyConstraint foreignKeyConstraint, int actions) {
			// Both actions start as NoAction, so a value of 0 leaves them unchanged.
			foreignKeyConstraint.UpdateAction = ForeignKeyAction.NoAction;
			foreignKeyConstraint.DeleteAction = ForeignKeyAction.NoAction;

			//Update Value SetDefault
			if ((actions & 3) == 3)
				foreignKeyConstraint.UpdateAction = ForeignKeyAction.SetDefault;

			//Update cascade
			else if ((actions & 1) == 1)
				foreignKeyConstraint.UpdateAction = ForeignKeyAction.Cascade;

			//Update Value SetNull
			else if ((actions & 2) == 2)
				foreignKeyConstraint.UpdateAction = ForeignKeyAction.SetNull;

			//Delete Value SetDefault
			if ((actions & 768) == 768)
				foreignKeyConstraint.DeleteAction = ForeignKeyAction.SetDefault;

			//Delete cascade
			else if ((actions & 256) == 256)
				foreignKeyConstraint.DeleteAction = ForeignKeyAction.Cascade;

			//Delete Value SetNull
			else if ((actions & 512) == 512)
				foreignKeyConstraint.DeleteAction = ForeignKeyAction.SetNull;

		}

		/// <summary>
		/// Get the table name for the table id 
		/// </summary>
		private string GetConstraintTableName(int tableId) {
			const string SQL = @"select name as TableName
from [database schema] 
where typeId = 1
and objectid = @TableId";
			// The parameter name has no prefix here; Load is given the bare name "TableId".
			Dictionary<string, object> parameters = new Dictionary<string, object> { { "TableId", tableId } };
			List<Dictionary<string, object>> tableName = Load(SQL, parameters);
			if (!tableName.Any()) {
				throw new SqlException("Cannot get table name for id " + tableId);
			}
			// Only the first matching row is used.
			return tableName.First()["TableName"].ToString();
		}

		/// <summary>
		/// Get the column name for the parent table 
		/// </summary>
		/// <param name="parentTableId"></param>
		/// <returns></returns>
		private string GetConstraintParentColumn(int parentTableId) {
			const string SQL = @"select scriptValue as ParentColumnName
from [database schema] 
where typeId = 2
and foreignReference = @ParentTableId
and options=12";
			Dictionary<string, object> parameters = new Dictionary<string, object> { { "ParentTableId", parentTableId } };
			List<Dictionary<string, object>> parentColumn = Load(SQL, parameters);
			if (!parentColumn.Any()) {
				throw new SqlException("Cannot get parent column name for id " + parentTableId);
			}
			return parentColumn.First()["ParentColumnName"].ToString();
		}

		/// <summary>
		/// Get relationship metadata from the system tables 
		/// </summary>
		/// <returns></returns>
		private List<Dictionary<string, object>> GetRelationships() {
			const string SQL = @"select name as ConstraintName,
reference as ParentTableId,
foreignReference as TableId,
scriptValue as ColumnName,
options as Actions
from [database schema] 
where typeid =7";
			return Load(SQL);
		}

		/// <summary>
		/// Unsupported command 
		/// </summary>
		public override string GetCreateSequenceSql(string tableName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported command 
		/// </summary>
		public override string GetCreateTriggerSql(string tableName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported command 
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public override string GetDropSequenceSql(string tableName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Unsupported command 
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns></returns>
		public override string GetDropTriggerSql(string tableName) {
			throw new NotSupportedException();
		}

		/// <summary>
		/// Returns SQL for paging 
		/// </summary>
		public string GetPagingSql(PagingParameters pagingParameters) {
			// A new paging logic object is created on every call; it holds no state between calls.
			IPagingLogic pagingLogic = new AnsiPagingLogic();

			return pagingLogic.BuildPagingSql(pagingParameters);
		}

		/// <summary>
		/// Parses the database name from a connection string 
		/// </summary>
		/// <returns></returns>
		public override string GetDatabaseNameFromConnectionString() {
			// A null or empty connection string gives null, the same as a string with no Data
			// Source key.
			if (String.IsNullOrEmpty(ConnectionString)) {
				return null;
			}

			int index = ConnectionString.ToUpper().IndexOf("Data Source=".ToUpper());

			if (index != -1) {
				// Only the text up to the next semicolon is kept, and surrounding single quotes
				// are then trimmed off.
				string[] pieces = ConnectionString.Substring(index + "Data Source=".Length).Split(';');
				if (pieces.Length > 0) {
					return pieces[0].Trim('\'');
				}
			}

			return null;
		}

		/// <summary>
		/// VistaDB does not change databases in this way 
		/// </summary>
		/// <param name="databaseName"></param>
		public override string BuildDatabaseSpecificConnectionString(string databaseName) {
			// The connection string is returned unchanged, because the file named in it is the
			// only database.
			return ConnectionString;
		}

		/// <summary>
		/// Get all indexes for a particular table 
		/// </summary>
		/// <param name="tableName"></param>
		/// <returns>A list of Indexes for the table</returns>
		public List<Index> GetIndexesForTable(string tableName) {
			return IndexHelper.GetIndexesForTable(Connection, tableName);
		}

		/// <summary>
		/// Returns true if a particular index exists on a table 
		/// </summary>
		/// <param name="tableName">The name of the table</param>
		/// <param name="indexName">The name of the index to check</param>
		/// <returns>True if the index exists</returns>
		public bool IndexExists(string tableName, string indexName) {
			// Only the index name is checked; tableName is not part of the query, so a same-named
			// index on any table counts.
			string sql = string.Format("select 1 from [database schema] where typeid = 2 and name='{0}'", EscapeLiteral(indexName));
			object result = ExecuteScalar(sql);
			return result != null && result != DBNull.Value;
		}

		/// <summary>
		/// Auto generate the SQL for an index 
		/// </summary>
		/// <param name="tableName">The name of the table</param>
		/// <param name="index">The index meta data</param>
		/// <returns>The SQL to create the index</returns>
		public string GetCreateIndexSql(string tableName, Index index) {
			return IndexHelper.GetDefaultIndexSql(this, tableName, index);
		}

		/// <summary>
		/// Doubles single quotes so a value can be placed inside a SQL string literal
		/// </summary>
		private static string EscapeLiteral(string value) {
			// Worked example: it's becomes it''s. A null value stays null.
			return value == null ? null : value.Replace("'", "''");
		}
	}
}

namespace KellermanSoftware.Caching.CacheProviders
{
    /// <summary>
    ///     The Oracle scripts the Oracle provider (032) runs: the table lookup takes the upper-case
    ///     table name as {0}; the create scripts take the table names in place of their markers.
    ///     The columns are the ones the base provider reads and writes.
    /// </summary>
    internal static class OracleConstants
    {
        public const string TableExistsSql = "SELECT TABLE_NAME FROM USER_TABLES WHERE TABLE_NAME = '{0}'";

        public const string CreateCacheTableSql = "CREATE TABLE [[TABLENAME]] (CacheGuid VARCHAR2(36) NOT NULL PRIMARY KEY, " +
            "CacheKey NVARCHAR2(2000), CacheObject NCLOB, AssemblyName NVARCHAR2(450), AssemblyVersion VARCHAR2(50), " +
            "BytesUsed NUMBER(19), ClassName NVARCHAR2(450), CreateDate TIMESTAMP, Dependencies NCLOB, Expiration VARCHAR2(50), " +
            "ExpirationDate TIMESTAMP, ExpirationMinutes NUMBER(10), LastUsed TIMESTAMP, ObjectType NVARCHAR2(450), TimesUsed NUMBER(19))";

        public const string CreateSyncTableSql = "CREATE TABLE [[SYNCTABLENAME]] (SyncGuid VARCHAR2(36) NOT NULL PRIMARY KEY, ChangeDate TIMESTAMP)";
    }
}

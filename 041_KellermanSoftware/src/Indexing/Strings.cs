namespace Indexing
{
    /// <summary>
    /// Constant texts of the engine.
    /// </summary>
    internal static class Strings
    {
        /// <summary>Product code for the licence check (short name and major version).</summary>
        public const string NinjaDatabaseProProductId = "NDBP-V3";

        /// <summary>Product name for the licence check.</summary>
        public const string VersionNumber = "Ninja Database Pro";

        /// <summary>Name of backup number {1} of database {0}.</summary>
        public const string TableIndex = "{0}.{1}.prifl";

        public const string DatabaseNoOpen = "The database is not open. Call OpenDatabase first.";

        /// <summary>Error text for a stored type that cannot be found; {0} is the type name.</summary>
        public const string DbEngineTypeMissing = "The type {0} stored in the database could not be found.";
    }

    /// <summary>
    /// File name endings of a database's files.
    /// </summary>
    internal static class NinjaDatabaseExtensions
    {
        /// <summary>The data file.</summary>
        public const string Database = ".pridx";

        /// <summary>The index file (type table, block list, record and link marks).</summary>
        public const string Backup = ".noproj";

        /// <summary>The copy of the index file taken when a transaction begins.</summary>
        public const string Lock = ".prisc";

        /// <summary>The temporary file of a rewrite.</summary>
        public const string Cache = ".prirl";
    }

    internal static class Miscellaneous
    {
        public const string PAGE_NUMBER_MUST_BE_POSITIVE = "The page number must be greater than zero.";
        public const string PAGE_SIZE_MUST_BE_POSITIVE = "The page size must be greater than zero.";
        public const string INDEX_NAME_CANNOT_BE_EMPTY_OR_NULL = "The index name cannot be empty or null.";
    }
}

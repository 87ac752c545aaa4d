using System;

namespace KellermanSoftware.NetDataAccessLayer.Attributes
{
    /// <summary>
    /// Used to define a singular column or plurality of columns as a unique
    /// index.  This is not supported for all database types yet.  When 
    /// supported, this attribute will automatically create a unique constraint
    /// for the table.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TableIndexAttribute : Attribute
    {
        /// <summary>
        /// Is this a unique index?
        /// </summary>
        private readonly bool _isUnique;

        /// <summary>
        /// Comma delimited list of columns.  For example:
        /// Name
        /// Name, Nickname
        /// customerid, department
        /// etc
        /// </summary>
        private readonly string _commaDelimitedListOfColumns;

        /// <summary>
        /// A name for the index, which if empty will be automatically generated.  It is recommended
        /// to allow NetDataAccessLayer to name the index and leave an empty string.  If you 
        /// supply a name that matches from a previous iteration it will not be in a bad index
        /// in the database.  A shared naming scheme is important so the NetDataAccessLayer can
        /// approximate which indexes and automatically created.
        /// </summary>
        private string _indexName = string.Empty;

        /// <summary>
        /// An optional where clause, which if provided will create a partial index on SQL Server
        /// </summary>
        private string _whereClause = string.Empty;

        /// <summary>
        /// Constructor
        /// </summary>
        public TableIndexAttribute(bool isUnique, string indexName, string commaDelimitedListOfColumns)
        {
            // The class allows multiple use, so one class can declare several indexes. This
            // constructor leaves WhereClause as an empty string.
            _isUnique = isUnique;
            // Stored as passed, so a null argument replaces the empty-string default.
            _indexName = indexName;
            // Kept as one raw string and not split or trimmed here. "Name, Nickname" keeps the
            // space after the comma.
            _commaDelimitedListOfColumns = commaDelimitedListOfColumns;
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public TableIndexAttribute(bool isUnique, string indexName, string commaDelimitedListOfColumns, string whereClause)
        {
            _isUnique = isUnique;
            _indexName = indexName;
            _commaDelimitedListOfColumns = commaDelimitedListOfColumns;
            // Stored as passed; null replaces the empty-string default just as for the name.
            _whereClause = whereClause;
        }

        /// <summary>
        /// Is this a unique index?
        /// </summary>
        public bool IsUnique
        {
            get
            {
                return _isUnique;
            }
        }

        /// <summary>
        /// A name for the index, which if empty will be automatically generated.  It is recommended
        /// to allow NetDataAccessLayer to name the index and leave an empty string.  If you 
        /// supply a name that matches from a previous iteration it will not be in a bad index
        /// in the database.  A shared naming scheme is important so the NetDataAccessLayer can
        /// approximate which indexes and automatically created.
        /// </summary>
        public string IndexName
        {
            get
            {
                return _indexName;
            }
        }

        /// <summary>
        /// An optional where clause, which if provided will create a partial index on SQL Server
        /// </summary>
        public string WhereClause
        {
            get
            {
                // Empty unless the four-argument constructor supplied a value.
                return _whereClause;
            }
        }

        /// <summary>
        /// Comma delimited list of columns.  For example:
        /// Name
        /// Name, Nickname
        /// customerid, department
        /// etc
        /// </summary>
        public string CommaDelimitedListOfColumns
        {
            get
            {
                return _commaDelimitedListOfColumns;
            }
        }
    }
}

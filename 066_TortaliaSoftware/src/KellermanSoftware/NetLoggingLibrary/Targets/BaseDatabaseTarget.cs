using System;
using System.Data;
using System.Xml.Serialization;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// Logs a message to the database.
    /// </summary>
    [Serializable]
    public abstract class BaseDatabaseTarget : BaseTarget, ICloseConnection, IDisposable
    {

        #region Fields
        private string _connectionString;
        private string _tableName;
        private bool _initialized;
        private bool _setup;
        private bool _disposed;
        #endregion

        #region Constructor
        protected BaseDatabaseTarget()
        {
            // Defaults. Table "tblLog" is created on first log when AutoCreateTable is set.
            MaxEntries = Defaults.DefaultMaxLogEntries;
            TableName = "tblLog";
        }

        #endregion

        #region Properties

        /// <summary>
        /// The connection to use for the database
        /// </summary>
        [XmlIgnore]
        public abstract IDbConnection Connection { get; set; }

        /// <summary>
        /// If no connection exists one can be created from the connection string
        /// </summary>
        public string ConnectionString
        {
            get => _connectionString;

            set
            {
                // A new connection string closes the current connection and forces validation and
                // table setup again on the next entry.
                _connectionString = value;
                CloseConnection();
                _setup = false;
                _initialized = false;
            }
        }


        /// <summary>
        /// Allows for SQL injection.  Protect yourself from SQL Injection when xml is passed
        /// in for this property.  The table that all logs will be written to
        /// </summary>
        public virtual string TableName
        {
            get => _tableName;

            set
            {
                // Changing the table closes the connection and reruns setup, so the new table is
                // checked or created before it is used.
                _tableName = value;
                CloseConnection();
                _setup = false;
                _initialized = false;
            }
        }


        /// <summary>
        /// The maximum number of log entries allowed in the database
        /// </summary>
        public int MaxEntries { get; set; }

        #endregion

        #region Implementation



        /// <summary>
        /// Opens the connection
        /// </summary>
        public abstract void OpenConnection(string connectionString);

        public abstract void ClearTable(string tableName);
        
        /// <summary>
        /// This method performs the actual logging
        /// </summary>
        /// <param name="entry"></param>
        /// <returns></returns>
        public override bool LogMessage(LogEntry entry)
        {
            // Order matters: validate, open, make sure the table exists, trim, then insert.
            // Trimming runs before the insert, so the new row is never removed by it.
            Initialize();
                
            OpenConnection();

            SetupDatabase();

            RollMaxEntries();

            InsertLogRecord(entry);
            return true;
        }


        /// <summary>
        /// Closes the connection to the database
        /// </summary>
        public void CloseConnection()
        {
            // Only an open connection is closed, so this is harmless to call repeatedly or before
            // anything was opened.
            if (Connection != null && Connection.State == ConnectionState.Open)
            {
                Connection.Close();
            }
        }


        /// <summary>
        /// Insert the log record into the database
        /// </summary>
        public abstract void InsertLogRecord(LogEntry entry);

        /// <summary>
        /// Truncate the log table
        /// </summary>
        public override void ClearLog()
        {
            // The table is set up before truncating so that a missing table is created first. The
            // connection is closed even when truncation throws, and the next entry reopens it.
            base.ClearLog();

            try
            {
                OpenConnection();
                SetupDatabase();

                ClearTable(TableName);
            }
            finally
            {
                CloseConnection();
            }
        }

        #endregion

        #region Private methods


        /// <summary>
        /// Prepare the connection
        /// </summary>
        protected void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // Either an assigned Connection or a ConnectionString is enough. A Connection wins
            // when both are set.
            if (Connection == null && string.IsNullOrEmpty(ConnectionString))
            {
                throw new Exception("Either Connection or the Connection string must be set");
            }

            if (string.IsNullOrEmpty(TableName))
            {
                throw new Exception("Table name is missing");
            }

            // Validation runs once until ConnectionString or TableName changes.
            _initialized = true;
        }

        //Implement IDisposable.
        public void Dispose()
        {
            Dispose(true);

            GC.SuppressFinalize(this);
        }

        // Protected implementation of Dispose pattern.
        protected virtual void Dispose(bool disposing)
        {
            // Runs once, and only when a connection exists. Connection is then null, so a later
            // entry would build a fresh one from ConnectionString.
            if (!_disposed && Connection != null)
            {
                _disposed = true;
                CloseConnection();
                Connection.Dispose();
                Connection = null;
            }
        }

        private void SetupDatabase()
        {
            // Table and procedure checks run once per connection string and table name, not on
            // every entry.
            if (_setup)
            {
                return;
            }
            AutoCreateTable();
            AutoCreateStoredProcedure();
            _setup = true;
        }

        private void AutoCreateTable()
        {
            var autoTable = this as IAutoSetupTable;
            if (autoTable != null)
            {
                if (autoTable.AutoCreateTable)
                {
                    // Existence is checked first so an existing table is never recreated.
                    if (!autoTable.TableExists(TableName))
                    {
                        autoTable.CreateTable(TableName);
                    }
                }
            }
        }

        private void AutoCreateStoredProcedure()
        {
            var autoProc = this as IAutoSetupStoredProcedure;
            if (autoProc != null)
            {
                if (autoProc.AutoCreateStoredProcedure)
                {
                    if (!autoProc.StoredProcedureExists(autoProc.StoredProcedureName))
                    {
                        autoProc.CreateStoredProcedure(autoProc.StoredProcedureName, TableName);
                    }
                }
            }
        }

        /// <summary>
        /// Make sure the connection is open and ready for operation.  Uses a connection object
        /// or the connection string
        /// </summary>
        private void OpenConnection()
        {
            //Connection object takes precedence
            if (Connection != null)
            {
                // A caller-supplied connection is reopened when closed but never replaced.
                if (Connection.State == ConnectionState.Closed)
                {
                    Connection.Open();
                }
            }
            else //Create the object if the connection string is there
            {
                OpenConnection(ConnectionString);
            }

        }

        /// <summary>
        /// Roll the entries if the provider supports it
        /// </summary>

        private void RollMaxEntries()
        {
            var rolling = this as IDatabaseRolling;
            if (rolling != null)
            {
                rolling.RollMaxEntries();
            }
        }

        #endregion
    }
}

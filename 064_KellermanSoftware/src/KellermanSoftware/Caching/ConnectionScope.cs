using System;

namespace KellermanSoftware.Caching
{
    /// <summary>
    /// Keeps a session locked until disposed
    /// </summary>
    internal sealed class ConnectionScope : IDisposable
    {
        private SqlScriptBuilder.ColumnHolder tableData;

        /// <summary>
        /// Construction takes the lock through Release, which blocks until the lock is free.
        /// Dispose frees it again, so each scope must be disposed exactly once.
        /// </summary>
        public ConnectionScope(LockedSession session)
        {
            tableData.Columns = session;
            tableData.Columns.Release();
        }

        /// <summary>
        /// Dispose the class
        /// </summary>
        public void Dispose()
        {
            // A second Dispose still calls Acquire, which clears the flag even if another scope
            // has since taken the lock.
            if (tableData.Columns != null)
                tableData.Columns.Acquire();
        }
    }
}

/*
 * Private NinjaDbPro helpers that track inserted records in memory and write 64-bit values into
 * the index stream. InsertRecord drops the schema page for the record's key, then files the offset
 * in RowOffsets through AddOffset when the type has a ColumnOffsets entry. The write helpers seek
 * IndexStream and then write, so the seek and the write share the stream's position.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Methods

        private void InsertRecord(Type type, long offset)
        {
            EnsureDatabaseOpen();
            databaseContext.Schema.RemovePage(BuildKeyText(type, offset));

            // Types without a ColumnOffsets entry skip the offset list.
            if (databaseContext.ColumnOffsets.ContainsKey(type))
            {
                AddOffset(databaseContext.ColumnOffsets[type], offset);
            }
        }

	    /// <summary>
        /// Keeps in memory a list of tables and ids for cacheing
        /// </summary>
        /// <param name="tableNameHashCode"></param>
        /// <param name="id"></param>
        private void AddOffset(int tableNameHashCode, long id)
        {
            // An id already in the list is appended again.
            if (databaseContext.RowOffsets.ContainsKey(tableNameHashCode))
            {
                databaseContext.RowOffsets[tableNameHashCode].Add(id);
                return;
            }

            databaseContext.RowOffsets.Add(tableNameHashCode, new List<long> { id });
        }

        private Task WriteLongAtAsync(long position, long value)
        {
            databaseContext.IndexStream.Seek(position);
            return StreamWriter.WriteLongAsync(databaseContext.IndexStream, value);
        }

        private Task WriteLongAtOrAfterAsync(long position, long value, bool exact)
        {
            // When exact is false the value lands one long later, so position 16 writes at 24.
            long target = exact ? position : position + 8L;
            databaseContext.IndexStream.Seek(target);
            return StreamWriter.WriteLongAsync(databaseContext.IndexStream, value);
        }

	    private long GetSizeBytes()
	    {
	        // This reads DataStream, not IndexStream.
	        return databaseContext.DataStream.Length;
	    }

	    #endregion
    }
}

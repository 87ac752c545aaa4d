/*
 * Finds a named search index for a record type and marks unreadable records at the end of the data
 * file, plus small filter classes. Index lookup opens-checks the database and loads the type's
 * table before asking the record writer for the index. Each filter keeps its comparison values in
 * public fields, which must be set before its match method is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Properties;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Get an index of a table by its name
        /// </summary>
        public async Task<IIndex> FindIndexAsync<T>(string indexName) where T : class, new()
        {
            // Null and empty names are both rejected before any database work is done.
            if (string.IsNullOrEmpty(indexName)) throw new ArgumentNullException(Messages.CannotBeNullOrEmpty);

            EnsureDatabaseOpen();
            Type type = typeof (T);
            // The table for T is loaded before its type index is read and used in the lookup.
            await LoadTableAsync(type).ConfigureAwait(false);

            int index = GetTypeIndex(type);
            var searchIndex = await recordWriter.GetIndexAsync(index, indexName).ConfigureAwait(false);
            return searchIndex;
        }

        private async Task RemoveInvalidTrailingRecordsAsync()
        {
            RecordIndex2 table = await InitializeAsync().ConfigureAwait(false);
            // Passing null fetches the record list with no filter argument.
            List<StringDecoder> records = table.GetRecords(null);

            //Walk from the end of the file until an intact record is found
            foreach (StringDecoder record in records.OrderByDescending(ReadLength))
            {
                // A record whose id maps to no known type cannot be read, so its offset is
                // recorded and the walk goes on.
                Type recordType = GetTypeById(record.GetIndex());
                if (recordType == null)
                {
                    AddOffset(record.GetIndex(), record.GetOffset());
                    continue;
                }

                // For example, a record with limit 100 needs at least 105 bytes for its one-byte
                // marker and four-byte count, so a 104-byte file flags it.
                long offset = record.GetLimit() + 1L + 4L;
                if (offset > fileStream.Length)
                {
                    AddOffset(record.GetIndex(), record.GetOffset());
                    continue;
                }

                fileStream.Seek(record.GetLimit());
                int recordLength = await ReadCountAsync(fileStream).ConfigureAwait(false);

                // With limit 100 and a read length of 50, a 200-byte file holds the record (150 <=
                // 200), so the walk stops and earlier records are kept.
                if (record.GetLimit() + recordLength <= fileStream.Length)
                {
                    break;
                }

                AddOffset(record.GetIndex(), record.GetOffset());
            }
        }

        private sealed class ValueEqualsFilter
        {
            public int expectedValue;

            public bool MatchesValue(KeyValuePair<Type, int> pair)
            {
                return pair.Value == expectedValue;
            }
        }

        private sealed class ListContainsFilter
        {
            public int targetItem;

            public bool ContainsItem(List<int> list)
            {
                return list.Contains(targetItem);
            }
        }

        private sealed class RecordKeyFilter
        {
            public int expectedKey;
            public long expectedOffset;

            /// <summary>
            /// A record matches only when both its Count and its Delay equal the stored values.
            /// </summary>
            public bool MatchesRecord(DataRecord record)
            {
                if (record.Count() != expectedKey)
                {
                    return false;
                }

                return record.Delay() == expectedOffset;
            }
        }

        private sealed class ItemMatchFilter
        {
            public RecordKeyFilter keyFilter;
            public DataRecord expectedRecord;

            /// <summary>
            /// Compares against the stored record's Version and Timestamp rather than against fixed
            /// values.
            /// </summary>
            public bool MatchesRecordId(DataRecord record)
            {
                if (record.Count() != expectedRecord.Version())
                {
                    return false;
                }

                return record.Delay() == expectedRecord.Timestamp();
            }
        }
    }
}

/*
 * Reads a record index from a storage stream, validates a license at most once per successful
 * check, and defines small predicate classes that match columns and records against stored
 * targets. LoadDatabaseAsync saves the stream position, seeks past the header, and lets
 * AsyncStreamReader.ProbeStreamAsync drive two reader callbacks on a ReadClosure that fills a
 * RecordIndex2, then seeks back. The matcher classes keep their targets in public fields, which
 * must be set before their predicate methods run.
 */
using KellermanSoftware.Indexing;
using KellermanSoftware.NinjaWinRTDatabase.Indices;
using KellermanSoftware.NinjaWinRTDatabase.Storages;
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Database that supports Windows Runtime Storage.
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Read the record index from the stream and restore the stream position afterwards
        /// </summary>
        private async Task<RecordIndex2> LoadDatabaseAsync(IStorageStream stream)
        {
            // The closure carries Owner and Result for both callbacks; Result is created up front,
            // so the caller gets an index object even when the readers add no entries.
            ReadClosure closure = new ReadClosure();
            closure.Owner = this;
            closure.Result = new RecordIndex2();

            Func<IStorageStream, Task<bool>> headerReader = closure.VerifyAsync;
            Func<IStorageStream, Task<bool>> bodyReader = closure.VerifyCachedAsync;

            // The caller's position is restored only when probing finishes without throwing;
            // reading itself starts just after the header, whose size comes from
            // ComputeHeaderSize.
            long offset = stream.Position;
            stream.Seek(ComputeHeaderSize());

            Task loadTask = AsyncStreamReader.ProbeStreamAsync(stream, headerReader, bodyReader);
            await loadTask.ConfigureAwait(false);

            stream.Seek(offset);
            return closure.Result;
        }

        /// <summary>
        /// Validate the license once
        /// </summary>
        private async Task CheckLicenseAsync()
        {
            // The flag is set only after a successful check, so a failed check leaves it false and
            // the next call validates again.
            if (core.IsLicensed)
                return;

            bool isValid = await FileOperations.UpdateCacheAsync(Field.DecodeString(null, 5, 111254999), ExpiringCache.ReadTableString(7, null, 100415883, null), 1, UserName, LicenseKey).ConfigureAwait(false);

            // On failure, FileOperations.CachedText becomes the exception message.
            if (!isValid)
                throw new NinjaDbProException(FileOperations.CachedText, new object[0]);

            core.IsLicensed = true;
        }

        private sealed class KeyMatchFilter<T> where T : class, new()
        {
            public ColumnInfo Target;

            /// <summary>
            /// The type comparison runs first and short-circuits, so GetValue is read only for
            /// columns of the target's source type.
            /// </summary>
            public bool MatchesKey(ColumnInfo column)
            {
                if (column.RecordType != Target.GetSourceType())
                    return false;

                return column.GetValue() == Target.GetExtra();
            }
        }

        private sealed class ObjectValueMatcher<T> where T : class, new()
        {
            public KeyMatchFilter<T> KeyMatcher;
            public object Value;

            public bool MatchesValue(ColumnInfo column)
            {
                return column.GetValue() == Value;
            }
        }

        private sealed class ConstantValueMatcher<T> where T : class, new()
        {
            public KeyMatchFilter<T> Matcher;
            public object Value;

            /// <summary>
            /// The comparison uses ==, matching the equality test in
            /// ObjectValueMatcher.MatchesValue.
            /// </summary>
            public bool MatchesValue(ColumnInfo column)
            {
                return column.GetValue() == Value;
            }
        }

        private sealed class ColumnPairMatcher<T> where T : class, new()
        {
            public KeyMatchFilter<T> KeyMatcher;
            public ColumnInfo Left;
            public ColumnInfo Right;
            public int LeftIndex;
            public int RightIndex;

            /// <summary>
            /// With LeftIndex 2 and RightIndex 3, a record with Version 2 and Count 3 matches when
            /// its Delay equals Right.RecordId; MatchesRow applies the same two checks but compares
            /// Timestamp with Left.RecordId.
            /// </summary>
            public bool MatchesColumn(DataRecord record)
            {
                if (record.Version != LeftIndex)
                    return false;

                if (record.Count != RightIndex)
                    return false;

                return record.Delay == Right.RecordId;
            }

            public bool MatchesRow(DataRecord record)
            {
                if (record.Version != LeftIndex)
                    return false;

                if (record.Count != RightIndex)
                    return false;

                return record.Timestamp == Left.RecordId;
            }
        }
	}
}

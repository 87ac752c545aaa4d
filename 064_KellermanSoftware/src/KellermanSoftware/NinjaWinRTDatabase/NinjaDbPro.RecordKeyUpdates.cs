using System;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Updates the cached record keys that point to the old value so that they point to the new value
        /// </summary>
        /// <param name="kind">The kind of record that is referenced</param>
        /// <param name="oldValue">The value the cached keys currently hold</param>
        /// <param name="newValue">The value the cached keys are set to</param>
        private async Task UpdateRecordKeysAsync(int kind, long oldValue, long newValue)
        {

            // Nothing is loaded when no cached record refers to this kind, so unreferenced kinds
            // cost no database read.
            if (!IsReferenced(kind))
                return;

            var cacheStore = await LoadDatabaseAsync().ConfigureAwait(false);

            var kindMatches = cacheStore.GetItems().Where(t => t.GetOwner().GetKeyId() == kind && t.GetOwner().GetKeyValue() == oldValue);
            foreach (var token in kindMatches)
            {
                // Stored data is read only outside a transaction; inside one, only the cached keys
                // change here.
                if (!IsTransactionOpen)
                {
                    // The read finishes before the cached key changes, because each step awaits
                    // before the next runs.
                    await WriteLongAtOrAfterAsync(token.GetOffset(), newValue, true).ConfigureAwait(false);
                }

                token.GetOwner().SetKeyLimit(newValue);
            }

            // A record can match both by kind and by value, so it may take both a key limit and a
            // revision update in one call.
            var valueMatches = cacheStore.GetItems().Where(t => t.GetOwner().GetRank() == kind && t.GetOwner().GetOffset() == oldValue);
            foreach (var token in valueMatches)
            {
                if (!IsTransactionOpen)
                {
                    // The last argument is false here and true in the first loop, so the read
                    // differs by whether the kind or the value matched.
                    await WriteLongAtOrAfterAsync(token.GetOffset(), newValue, false).ConfigureAwait(false);
                }

                token.GetOwner().SetRevision(newValue);
            }
        }

        /// <summary>
        /// Adds the keys of all cached records that match to the key list, skipping keys that are already there
        /// </summary>
        /// <param name="keyId">The key id to match</param>
        /// <param name="rank">The rank to match</param>
        /// <param name="keyValue">The key value to match</param>
        private async Task CollectMatchingRecordsAsync(int keyId, int rank, long keyValue)
        {
            var cacheStore = await LoadDatabaseAsync().ConfigureAwait(false);

            var matches = cacheStore.GetItems().Where(token =>
                token.GetOwner().GetKeyId() == keyId &&
                token.GetOwner().GetRank() == rank &&
                token.GetOwner().GetKeyValue() == keyValue);

            foreach (var token in matches)
            {
                long offset = token.GetOwner().GetOffset();
                // A key counts as a duplicate only if its key id, rank, key value and offset all
                // match, so records that share the first three but sit at different offsets are
                // all added.
                var existing = messageCatalogs.Where(key =>
                    key.GetKeyId() == keyId &&
                    key.GetRank() == rank &&
                    key.GetKeyValue() == keyValue &&
                    key.GetOffset() == offset);

                // The scan reruns for each match, so the cost grows with the list size times the
                // number of matches.
                if (!existing.Any())
                {
                    messageCatalogs.Add(token.GetOwner());
                }
            }
        }

        #endregion

        #region Nested Types

        private sealed class QueryContext
        {
            public int expectedKind;
            public int expectedStatus;
            public long expectedId;

            public bool Matches(AwaitToken token)
            {
                // All three fields must match; a mismatch in any one rejects the token.
                if (token.GetOwner().GetKeyId() != expectedKind)
                    return false;

                if (token.GetOwner().GetRank() != expectedStatus)
                    return false;

                return token.GetOwner().GetOffset() == expectedId;
            }
        }

        private sealed class ChildRecordFilter
        {
            public QueryContext filter;
            public long expectedValue;

            public bool Matches(RecordKey key)
            {
                if (key.GetKeyId() != filter.expectedKind)
                    return false;

                if (key.GetRank() != filter.expectedStatus)
                    return false;

                if (key.GetKeyValue() != expectedValue)
                    return false;

                // The key value is checked against this filter's own value, while the other fields
                // come from the shared context.
                return key.GetOffset() == filter.expectedId;
            }
        }

        #endregion
    }
}

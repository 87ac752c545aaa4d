/*
 * Three lookups over record keys matched on database id, table rank and index value. Each first
 * checks the in-memory messageCatalogs list, and only when nothing matches there does it await
 * LoadDatabaseAsync and filter the loaded items by their owner key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using KellermanSoftware.Caching;


namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        private async Task<List<RecordKey>> GetRowsByIndex(int databaseId, int tableId, long indexId)
        {
            var rows = new List<RecordKey>();

            // A match here ends the lookup with an empty list, so the database is never loaded.
            var pending = messageCatalogs.Where(d => d.GetKeyId() == databaseId && d.GetRank() == tableId && d.GetKeyValue() == indexId);
            if (pending.Any())
                return rows;

            var database = await LoadDatabaseAsync().ConfigureAwait(false);
            var tokens = database.GetItems().Where(t => t.GetOwner().GetKeyId() == databaseId && t.GetOwner().GetRank() == tableId && t.GetOwner().GetKeyValue() == indexId);

            // Owners are added in the order GetItems enumerates them.
            foreach (var token in tokens)
            {
                rows.Add(token.GetOwner());
            }

            return rows;
        }

        private async Task<RecordKey> GetRowAt(int databaseId, int tableId, long indexId, long position)
        {
            var pending = messageCatalogs.Where(d => d.GetKeyId() == databaseId && d.GetRank() == tableId && d.GetKeyValue() == indexId);
            if (pending.Any())
                return null;

            var database = await LoadDatabaseAsync().ConfigureAwait(false);
            var index = 0;
            var tokens = database.GetItems().Where(t => t.GetOwner().GetKeyId() == databaseId && t.GetOwner().GetRank() == tableId && t.GetOwner().GetKeyValue() == indexId);

            foreach (var token in tokens)
            {
                // Position is zero-based because the post-increment compares before adding one:
                // position 2 returns the third matching owner, and a position past the last match
                // falls through to null.
                if (index++ == position)
                    return token.GetOwner();
            }

            return null;
        }

        private async Task<bool> RemoveIndex(int databaseId, int tableId, long indexId, long offset)
        {
            // Offset is also matched here, so only one exact pending entry is targeted.
            var pending = messageCatalogs.Where(d => d.GetKeyId() == databaseId && d.GetRank() == tableId && d.GetKeyValue() == indexId && d.GetOffset() == offset);
            var row = pending.FirstOrDefault();
            if (row != null)
            {
                // Only the first matching pending entry is removed.
                messageCatalogs.Remove(row);
                return true;
            }

            var database = await LoadDatabaseAsync().ConfigureAwait(false);
            var tokens = database.GetItems().Where(t => t.GetOwner().GetKeyId() == databaseId && t.GetOwner().GetRank() == tableId && t.GetOwner().GetKeyValue() == indexId && t.GetOwner().GetOffset() == offset);

            // Reports whether a matching item exists, leaving the loaded database unchanged.
            return tokens.Any();
        }
    }
}

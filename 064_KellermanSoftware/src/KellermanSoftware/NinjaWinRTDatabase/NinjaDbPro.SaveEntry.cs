/*
 * Saves one object by inserting it with a newly assigned identifier or by updating it under its
 * existing one. SaveEntryAsync reads the primary key value and picks a path: a forced insert when
 * GetIsModified reports true, a new insert when the key is 0, and otherwise an update.
 * GetRecordCountAsync supplies new identifiers from the per-type counters in typeIds, seeding each
 * counter once from the stored keys. Every path ends by storing the identifier on the entry and
 * registering the type with schemaManager.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;

using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// NinjaDbPro database which stores and retrieves objects
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Inserts or updates the object held by the entry. New objects get the next identifier of their type.
        /// </summary>
        /// <param name="entry">The entry holding the object and its type</param>
        /// <param name="cancellation"></param>
        private async Task SaveEntryAsync(ColumnMapping entry, CancellationToken cancellation)
        {
            PropertyInfo identityProperty = MetadataCache.GetPrimaryKeyProperty(entry.DataType);
            PropertyInfo keyProperty = MetadataCache.FindBoolProperty(entry.DataType);

            // A null key value converts to 0, so it takes the new-insert path below.
            long count = Convert.ToInt64(identityProperty.GetValue(entry.Value, null));

            if (GetIsModified())
            {
                // The table is created before the insert because this path skips
                // GetRecordCountAsync, which would otherwise create it.
                await CreateTableAsync(entry.DataType).ConfigureAwait(false);
                ExecuteTriggers(entry.DataType, entry.Value, TriggerAction.BeforeInsert);

                if (keyProperty != null)
                    keyProperty.SetValue(entry.Value, false, null);

                // Inserts under the identifier already on the object; no new one is assigned here.
                await InsertRecordAsync(entry, count, cancellation).ConfigureAwait(false);
            }
            else if (count == 0)
            {
                ExecuteTriggers(entry.DataType, entry.Value, TriggerAction.BeforeInsert);

                PropertyInfo sourceProperty = MetadataCache.FindDateTimeProperty(entry.DataType);
                if (sourceProperty != null)
                    sourceProperty.SetValue(entry.Value, DateTime.Now, null);

                PropertyInfo computedProperty = MetadataCache.FindTimestampProperty(entry.DataType);
                if (computedProperty != null)
                    computedProperty.SetValue(entry.Value, DateTime.Now, null);

                // Must run after the triggers and the DateTime stamps so the identifier is the
                // last value set before the insert.
                Task<long> countTask = GetRecordCountAsync(entry.DataType);
                count = await countTask.ConfigureAwait(false);

                // A boxed long cannot be set on an int property, so int keys are narrowed first;
                // values above Int32.MaxValue make Convert.ToInt32 throw.
                if (identityProperty.PropertyType != typeof(int))
                    identityProperty.SetValue(entry.Value, count, null);
                else
                    identityProperty.SetValue(entry.Value, Convert.ToInt32(count), null);

                if (keyProperty != null)
                    keyProperty.SetValue(entry.Value, false, null);

                await InsertRecordAsync(entry, count, cancellation).ConfigureAwait(false);
            }
            else
            {
                // Only a negative key reaches this check, because 0 took the branch above.
                if (count <= 0)
                    throw new NinjaDbProException(MaxLengthAttribute.DecodeString(null, 2, 1680976346), new object[0]);

                ExecuteTriggers(entry.DataType, entry.Value, TriggerAction.BeforeUpdate);

                PropertyInfo rowIdProperty = MetadataCache.FindTimestampProperty(entry.DataType);
                if (rowIdProperty != null)
                    rowIdProperty.SetValue(entry.Value, DateTime.Now, null);

                // The update and index step runs only when IsZeroValue returns true; otherwise
                // only the trigger and the timestamp apply.
                bool found = MetadataCache.IsZeroValue(entry.Value);
                if (found)
                {
                    if (keyProperty != null)
                        keyProperty.SetValue(entry.Value, false, null);

                    await UpdateAndIndex(entry, count, cancellation).ConfigureAwait(false);
                }

                entry.IsNullable = false;
            }

            // Records the final identifier on the entry, whether it is newly assigned or existing.
            entry.Expiry = count;
            Task saveTask = schemaManager.RegisterTypeAsync(entry.DataType);
            await saveTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Returns the next identifier for the type, creating its table when it does not exist yet
        /// </summary>
        /// <param name="entityType">The type of the records</param>
        private async Task<long> GetRecordCountAsync(Type entityType)
        {
            // After seeding, each call increments and returns the cached value, so a counter at 8
            // yields 9.
            if (typeIds.ContainsKey(entityType))
            {
                return typeIds[entityType] = typeIds[entityType] + 1L;
            }

            if (databaseContext.ColumnOffsets.ContainsKey(entityType))
            {
                // Seeds the counter from the keys already stored for the type: keys {3, 7} give 8,
                // and no keys give 1.
                CacheStore tableMetadata = await LoadDatabaseAsync().ConfigureAwait(false);
                List<long> identifiers = tableMetadata.GetKeys(databaseContext.ColumnOffsets[entityType]);

                long nextId = identifiers.Count == 0 ? 1L : identifiers.Max() + 1L;
                typeIds.Add(entityType, nextId);
                return nextId;
            }

            // An unknown type gets its table now, and its numbering starts at 1.
            await CreateTableAsync(entityType).ConfigureAwait(false);
            typeIds.Add(entityType, 1L);
            return 1L;
        }
    }
}

/*
 * Provides helpers that match triggers by action and type and match members by name, and also
 * lists a table's column names and reads cached objects. It exposes size queries and a flush entry
 * point that each run inside a session scope from lockProvider. The scope is disposed once the
 * awaited work completes.
 */
#pragma warning disable 1570,1591
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using TortaliaSoftware.Indexing;

namespace TortaliaSoftware.NinjaWinRTDatabase {
    public sealed partial class NinjaDbPro : IDisposable {
        private sealed class TriggerClosure {
            public TypeInfo ExpectedTypeInfo;
            public Type ExpectedType;
            public TriggerAction ExpectedAction;

            /// <summary>
            /// A trigger with a null TriggerType matches every type. Otherwise an exact match or
            /// assignability applies, so a trigger on a base type or interface also matches derived
            /// types.
            /// </summary>
            public bool Matches(ITrigger trigger) {
                if (trigger.TriggerAction != ExpectedAction)
                    return false;
                if (trigger.TriggerType == null)
                    return true;
                if (trigger.TriggerType == ExpectedType)
                    return true;
                return trigger.TriggerType.GetTypeInfo().IsAssignableFrom(ExpectedTypeInfo);
            }
        }

        private sealed class PropertyClosure {
            public PropertyInfo Property;

            public bool Matches(string[] parts) {
                // Only the second element is compared, so parts must have at least two entries or
                // indexing throws.
                return parts[1] == Property.Name;
            }
        }

        private sealed class FieldClosure {
            public FieldInfo Field;

            public bool Matches(string[] parts) {
                return parts[1] == Field.Name;
            }
        }

        private async Task<List<string>> GetColumnNamesAsync(Type tableType) {
            List<string> names = new List<string>();
            // The identity property name always comes first, followed by the index names the
            // record writer reports for the type's index.
            names.Add(ReflectionCache.GetIdentityProperty(tableType).Name);
            int typeIndex = GetTypeIndex(tableType);
            IEnumerable<string> indexNames = await recordWriter.GetIndexNamesAsync(typeIndex).ConfigureAwait(false);
            names.AddRange(indexNames);
            return names;
        }

        private async Task<object> ReadObjectAsync(Type targetType, long rowId) {
            string key = FormatKey(targetType, rowId);
            byte[] bytes = cache.Get(key);
            // A cache miss returns null without reading any other storage.
            if (bytes == null)
                return null;
            return await ((Task<object>)core.Serializer.DeserializeAsync(bytes, targetType)).ConfigureAwait(false);
        }

        public async Task<long> GetIndexSizeAsync() {
            using (SessionScope scope = lockProvider.Open()) {
                return await core.IndexStorage.GetSizeAsync().ConfigureAwait(false);
            }
        }

        public async Task<long> GetTotalFileSizeAsync() {
            using (SessionScope scope = lockProvider.Open()) {
                EnsureDatabaseOpen();
                long extra = await core.IndexStorage.GetSizeAsync().ConfigureAwait(false);
                // For example, storage 4096 plus header 512 plus index 1024 gives 5632.
                return GetStorageLength() + core.Header.Length + extra;
            }
        }

        private async Task FlushAsync2() {
            using (SessionScope scope = lockProvider.Open()) {
                // The scope stays open until FlushAsync3 finishes.
                await FlushAsync3().ConfigureAwait(false);
            }
        }
    }
}
#pragma warning restore 1570,1591

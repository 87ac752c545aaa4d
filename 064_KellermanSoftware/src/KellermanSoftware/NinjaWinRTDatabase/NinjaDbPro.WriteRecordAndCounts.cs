/*
 * Places serialized records in the storage stream, either reusing a free span found through the
 * writer or appending at the end, and records the resulting uncommitted and padding spans with
 * that writer. It also lists a type's key and index names, reads a count from a record header,
 * reads the schema file size under the access lock, and defines small matcher classes for
 * triggers, properties and fields.
 */
namespace KellermanSoftware.NinjaWinRTDatabase
{
    #region Using Directives
    using Attributes;
    using KellermanSoftware.Caching;
    using Storages;
    using System;
    using System.Collections.Generic;
    using System.Reflection;
    using System.Threading.Tasks;
    #endregion
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Returns the stream offset where the record starts; the format byte is written first,
        /// then the buffer.
        /// </summary>
        private async Task<long> WriteRecordAsync(IStorageStream stream, byte[] buffer, int limit, bool isWriting)
        {
            if (isWriting)
            {
                // From here on, limit includes the padding, so every span below covers the record
                // plus its padding.
                limit += IndexPadding;
            }
            long position;
            FileSpan entry = databaseContext.Writer.FindNearest(FieldType.Free, limit);
            if (entry != null)
            {
                position = entry.Id;
                stream.Seek(entry.Id);
                databaseContext.Writer.Remove(entry);
                // Any unused tail goes back to the writer as a separate span. For example, with
                // limit 116 and a 200-byte span at 1000, the record starts at 1000 and a span of
                // 84 is added at 1116.
                if (entry.Priority > limit)
                {
                    FileSpan remainder = new FileSpan(entry.Key, entry.Id + limit, entry.Priority - limit);
                    databaseContext.Writer.Add2(remainder);
                }
            }
            else
            {
                // With no suitable span, the record is appended, so the position becomes the
                // current stream length.
                if (stream.Position != stream.Length)
                {
                    stream.Seek(stream.Length);
                }
                position = stream.Position;
            }
            byte formatCode = (byte)DataFormat;
            await stream.WriteByteAsync(formatCode).ConfigureAwait(false);
            await StreamWriter.WriteBytesAsync(stream, buffer).ConfigureAwait(false);
            // Inside a transaction, the whole span is marked uncommitted.
            if (IsTransactionOpen)
            {
                databaseContext.Writer.Add2(new FileSpan(FieldType.Uncommitted, position, limit));
            }
            // Padding sits at the end of the span. With the example above and padding 16, that is
            // 16 zero bytes tracked as a span at 1100.
            if (isWriting && IndexPadding > 0)
            {
                Task writeTask = StreamWriter.WriteZerosAsync(stream, IndexPadding);
                await writeTask.ConfigureAwait(false);
                FileSpan footerSpan = new FileSpan(FieldType.Padding, position + limit - IndexPadding, IndexPadding);
                databaseContext.Writer.Add2(footerSpan);
            }
            return position;
        }

        public async Task<List<string>> GetColumnsAsync(Type t)
        {
            List<string> list = new List<string>();
            // The primary key name always comes first, followed by the index names for the type's
            // index.
            list.Add(RequiredAttribute.GetMemberName<MemberInfo>(MetadataCache.GetPrimaryKeyProperty(t), 823, 'ͅ'));
            int columnIndex = GetTypeIndex(t);
            IEnumerable<string> items = await databaseContext.Mapper.GetIndexNames(columnIndex).ConfigureAwait(false);
            list.AddRange(items);
            return list;
        }

        /// <summary>
        /// Skips the leading format byte, then adds one to the value read after it.
        /// </summary>
        private static async Task<int> CountRecordsAsync(IStorageStream stream)
        {
            await stream.ReadByteAsync().ConfigureAwait(false);
            Task<int> readTask = StreamHelpers.ReadIntPairSumAsync(stream);
            return 1 + await readTask.ConfigureAwait(false);
        }

        /// <summary>
        /// Despite the name, this returns the schema file size while an access-lock scope is held.
        /// </summary>
        private async Task<long> GetCountAsync()
        {
            using (ConnectionScope transaction = accessLock.CreateScope())
            {
                return await schemaManager.GetSchemaFileSizeAsync().ConfigureAwait(false);
            }
        }

        private sealed class TriggerContext
        {
            public TypeInfo ExpectedInfo;
            public Type ExpectedType;
            public TriggerAction Action;

            /// <summary>
            /// A trigger with no type matches any type with the same action. Otherwise the type
            /// must match exactly or pass the assignability check.
            /// </summary>
            public bool Matches(ITrigger trigger)
            {
                if (trigger.TriggerAction != Action)
                {
                    return false;
                }
                if (trigger.TriggerType == null)
                {
                    return true;
                }
                if (trigger.TriggerType == ExpectedType)
                {
                    return true;
                }
                return RecordKey.IsAssignableType<TypeInfo, TypeInfo>(IgnoreColumnAttribute.ToTypeInfo<Type>(trigger.TriggerType, 946, 'Ϗ'), ExpectedInfo, 106, 'G');
            }
        }

        private sealed class PropertyMatchContext
        {
            public PropertyInfo Property;

            /// <summary>
            /// Only the second element of parts is compared, so the array must have at least two
            /// items.
            /// </summary>
            public bool MatchesProperty(string[] parts)
            {
                return parts[1] == RequiredAttribute.GetMemberName<MemberInfo>(Property, 425, 'Ǜ');
            }
        }

        private sealed class FieldMatchContext
        {
            public FieldInfo Field;

            public bool MatchesField(string[] parts)
            {
                return parts[1] == RequiredAttribute.GetMemberName<MemberInfo>(Field, 1012, 'Ά');
            }
        }
    }
}

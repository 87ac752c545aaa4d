/*
 * Builds record and payload sizes, formatted messages and cache keys, checks arguments and values,
 * runs the triggers that match a type and action, and copies chosen members between two objects.
 * AddToCache relies on FormatKey, so cached records are keyed by type and id. CopyValues walks
 * properties and then fields of one type, recursing into members whose type is a key of
 * core.TypeIds and passing list members to CopyFieldValues.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using TortaliaSoftware.Indexing;
using TortaliaSoftware.NinjaWinRTDatabase.Attributes;

namespace TortaliaSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro
    {
        private static int GetRecordSize(byte[] payload)
        {
            // One byte on top of the payload size: a 10-byte payload gives 14 from GetPayloadSize
            // and 15 here.
            return 1 + GetPayloadSize(payload);
        }

        private static int GetPayloadSize(byte[] payload)
        {
            // Four bytes more than the payload length; a null payload throws
            // NullReferenceException.
            return 4 + payload.Length;
        }

        private string FormatDatabaseMessage(int value)
        {
            string format = AsyncStreamReader.DecodePooledString(3L, 7, 1365082221);
            // The database name is format argument 0 and the value is argument 1.
            return string.Format(format, new object[] { DatabaseName, value });
        }

        private void ValidateRange(int first, int second)
        {
            // Both arguments must be positive; zero counts as out of range, and the first is
            // checked before the second.
            if (first <= 0)
                throw new ArgumentOutOfRangeException(Field.DecodeString(null, 8, 111254569), ExpiringCache.ReadTableString(8, null, 100415519, null));

            if (second <= 0)
                throw new ArgumentOutOfRangeException(Field.DecodeString(null, 2, 111254580), ExpiringCache.ReadTableString(3, null, 100415535, null));
        }

        private void ValidateValue(Type type, object value)
        {
            string message = resolver.Format(type, value);

            // The resolver signals failure only through a non-empty message; null or empty means
            // the value passes.
            if (!string.IsNullOrEmpty(message))
                throw new NinjaDbProException(message, new object[0]);
        }

        private static string FormatKey(Type type, long id)
        {
            string format = IgnoreColumnAttribute.DecodeString(1, 856558753, '\u00DD');
            // The key pairs the full type name with the id, so equal ids of different types give
            // different keys.
            return string.Format(format, new object[] { type.FullName, id });
        }

        private void AddToCache(IRecordMetadata record)
        {
            string key = FormatKey(record.RecordType, record.RecordId);
            cache.Add(key, new DataBlob(record.Payload));
        }

        private void InvokeTriggers(Type type, object entity, TriggerAction action)
        {
            var filter = new TriggerClosure();
            filter.ExpectedType = type;
            filter.ExpectedAction = action;
            // TypeInfo is resolved once here for the filter's Matches; a null type leaves it null
            // instead of throwing.
            filter.ExpectedTypeInfo = filter.ExpectedType == null ? null : filter.ExpectedType.GetTypeInfo();

            foreach (ITrigger trigger in triggers.Where(filter.Matches))
            {
                trigger.ExecuteTrigger(filter.ExpectedType, entity);
            }
        }

        private void CopyValues(object source, object target, Type type, List<string> members)
        {
            if (source == null || target == null)
                return;

            // Copying goes ahead when either object's runtime type equals type, not only when both
            // do.
            if (source.GetType() != type && target.GetType() != type)
                return;

            //Members are given as Type.Member
            var memberParts = new List<string[]>();
            foreach (string member in members)
            {
                string[] parts = member.Split(new[] { '.' });

                // Only entries with exactly one dot are kept: "Order.Total" stays, while "Total"
                // or "A.B.Total" is dropped.
                if (parts.Length == 2)
                    memberParts.Add(parts);
            }

            foreach (PropertyInfo property in ReflectionCache.GetDataProperties(type))
            {
                var filter = new PropertyClosure();
                filter.Property = property;

                string[] match = memberParts.Where(filter.Matches).FirstOrDefault();
                // The prefix is compared with the short type name, so a match for the member name
                // alone is not enough.
                if (match == null || match[0] != type.Name)
                    continue;

                object sourceValue = property.GetValue(source, null);

                // List members are handed on whole to CopyFieldValues with the same member list.
                if (ReflectionCache.IsListType(property.PropertyType))
                {
                    IList sourceList = sourceValue as IList;
                    IList targetList = property.GetValue(target, null) as IList;
                    CopyFieldValues(sourceList, targetList, property.PropertyType, members);
                    continue;
                }

                // Members of types outside core.TypeIds get the source value assigned directly.
                if (!core.TypeIds.Keys.Contains(property.PropertyType))
                {
                    property.SetValue(target, sourceValue, null);
                    continue;
                }

                object targetValue = property.GetValue(target, null);
                if (targetValue == null)
                {
                    // A missing nested target is created before recursing; this needs a public
                    // parameterless constructor.
                    targetValue = Activator.CreateInstance(property.PropertyType);
                    property.SetValue(target, targetValue, null);
                }

                // A null nested source value makes the recursive call return at once, leaving the
                // target member as it is.
                CopyValues(sourceValue, targetValue, property.PropertyType, members);
            }

            // Fields get the same filtering and recursion as properties but no list handling.
            foreach (FieldInfo field in ReflectionCache.GetDataFields(type))
            {
                var filter = new FieldClosure();
                filter.Field = field;

                string[] match = memberParts.Where(filter.Matches).FirstOrDefault();
                if (match == null || match[0] != type.Name)
                    continue;

                object sourceValue = field.GetValue(source);

                if (!core.TypeIds.Keys.Contains(field.FieldType))
                {
                    field.SetValue(target, sourceValue);
                    continue;
                }

                object targetValue = field.GetValue(target);
                if (targetValue == null)
                {
                    targetValue = Activator.CreateInstance(field.FieldType);
                    field.SetValue(target, targetValue);
                }

                CopyValues(sourceValue, targetValue, field.FieldType, members);
            }
        }
    }
}

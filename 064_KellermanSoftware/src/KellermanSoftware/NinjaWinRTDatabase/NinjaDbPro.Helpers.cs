#region Imports

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using KellermanSoftware.Caching;
using KellermanSoftware.NinjaWinRTDatabase.Attributes;
using KellermanSoftware.NinjaWinRTDatabase.Storages;

#endregion

namespace KellermanSoftware.NinjaWinRTDatabase
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        #region Private Methods

        /// <summary>
        /// Size of a payload including its one byte header
        /// </summary>
        /// <param name="data">The payload</param>
        /// <returns>The size in bytes</returns>
        private static int GetSizeWithHeader(byte[] data)
        {
            // The one-byte header is added on top of the length-prefixed size. For a 10-byte
            // payload this is 1 + 4 + 10 = 15.
            return 1 + GetPayloadSize(data);
        }

        /// <summary>
        /// Size of a payload including its length prefix
        /// </summary>
        /// <param name="data">The payload</param>
        /// <returns>The size in bytes</returns>
        private static int GetPayloadSize(byte[] data)
        {
            // The 4 bytes are the length prefix. An empty array still takes 4 bytes, and a null
            // array throws.
            return 4 + data.Length;
        }

        /// <summary>
        /// Builds a name from the database name and an index
        /// </summary>
        /// <param name="index">The index</param>
        /// <returns>The formatted name</returns>
        private string FormatName(int index)
        {
            return string.Format(DefaultValueAttribute.DecodeString(1, '7', 2103422559, null), DatabaseName, index);
        }

        /// <summary>
        /// Validates the page number and page size
        /// </summary>
        /// <param name="pageNumber">The page number</param>
        /// <param name="pageSize">The page size</param>
        private void ValidateRange(int pageNumber, int pageSize)
        {
            // Page numbers start at 1, so zero and negatives are rejected.
            if (pageNumber <= 0)
                throw new ArgumentOutOfRangeException(RecordKey.DecodeName(1332216177, '\u0012', 5), BaseStorage.ResolveCachedLabel(5, 396249365, 10));

            // A page must hold at least one item.
            if (pageSize <= 0)
                throw new ArgumentOutOfRangeException(RecordKey.DecodeName(1332216136, 'ü', 3), BaseStorage.ResolveCachedLabel(1, 396249464, 10));
        }

        /// <summary>
        /// Throws when the value cannot be stored for the type
        /// </summary>
        /// <param name="objectType">The type</param>
        /// <param name="value">The value</param>
        private void CheckConversion(Type objectType, object value)
        {
            string message = databaseContext.Definition.BuildScript(objectType, value);

            // A null or empty message means the value is accepted. Any text becomes the exception
            // message.
            if (!string.IsNullOrEmpty(message))
                throw new NinjaDbProException(message, new object[0]);
        }

        /// <summary>
        /// Builds the key text for a type and an id
        /// </summary>
        /// <param name="objectType">The type</param>
        /// <param name="id">The id</param>
        /// <returns>The key text</returns>
        private static string BuildKeyText(Type objectType, long id)
        {
            return string.Format(CacheStore.DecodeString(2, 593055814, null, null), Field.GetTypeName(objectType, 971, 1021), id);
        }

        /// <summary>
        /// Adds a cache item to the schema
        /// </summary>
        /// <param name="item">The cache item</param>
        private void LogEntry(ICacheItem item)
        {
            // The key is built from the item's type name and its Expiry value, which takes the
            // place of the id.
            string key = BuildKeyText(item.DataType, item.Expiry);
            var entry = new CacheEntry(item.Data);

            databaseContext.Schema.StorePage(key, entry);
        }

        /// <summary>
        /// Fires a trigger
        /// </summary>
        /// <param name="objectType"></param>
        /// <param name="objectToSave"></param>
        /// <param name="action"></param>
        private void ExecuteTriggers(Type objectType, object objectToSave, TriggerAction action)
        {
            var context = new TriggerContext();
            context.ExpectedType = objectType;
            context.Action = action;
            // A null type gives null type info here rather than throwing. Matching then has to
            // deal with null.
            context.ExpectedInfo = objectType == null ? null : objectType.GetTypeInfo();

            // Only triggers accepted by the context's Matches run, in collection order. An
            // exception from one trigger stops the ones after it and reaches the caller.
            foreach (var trigger in databaseContext.Triggers.Where(context.Matches))
            {
                trigger.ExecuteTrigger(context.ExpectedType, objectToSave);
            }
        }

        /// <summary>
        /// Copies the values of the named members from one object to another
        /// </summary>
        /// <param name="source">The object to copy from</param>
        /// <param name="target">The object to copy to</param>
        /// <param name="objectType">The type of the objects</param>
        /// <param name="memberNames">Member names in the form Type.Member</param>
        private void CopyMatchingMembers(object source, object target, Type objectType, List<string> memberNames)
        {
            // A missing object on either side ends the copy quietly, so a null nested member or
            // list item is skipped rather than created from the other side.
            if (source == null || target == null)
                return;

            //Only copy when one of the objects is of the expected type
            if (source.GetType() != objectType && target.GetType() != objectType)
                return;

            List<string[]> props = new List<string[]>();

            foreach (var temp in memberNames)
            {
                // Only names with exactly one dot are kept. A bare "Member" or a deeper "A.B.C" is
                // ignored.
                var arr = temp.Split('.');

                if (arr.Length == 2)
                    props.Add(arr);
            }

            foreach (var property in MetadataCache.GetMappableProperties(objectType))
            {
                var propertyContext = new PropertyMatchContext { Property = property };
                // If several names match the same property, only the first in list order is used.
                var items = props.Where(propertyContext.MatchesProperty).FirstOrDefault();

                if (items == null)
                    continue;

                // The type part of the name must match this level's type name. Nested objects are
                // copied only for names written with the nested type's name.
                if (!DefaultValueAttribute.StringMatches(items[0], objectType.Name, 615, 557))
                    continue;

                var val1 = property.GetValue(source, null);

                // Lists are checked before stored types, so a list property goes item by item and
                // is never assigned as a whole.
                if (MetadataCache.IsEnumerableType(property.PropertyType))
                {
                    CopyCollectionItems(val1 as IList, property.GetValue(target, null) as IList, property.PropertyType, memberNames);
                }
                else if (databaseContext.ColumnOffsets.Keys.Contains(property.PropertyType))
                {
                    var val2 = property.GetValue(target, null);

                    // A null nested target is filled with a new instance so the recursive copy has
                    // somewhere to write. The member type needs a public parameterless
                    // constructor, or Activator throws.
                    if (val2 == null)
                    {
                        val2 = Activator.CreateInstance(property.PropertyType);
                        property.SetValue(target, val2, null);
                    }

                    // The recursion reuses the same name list. The copy goes only as deep as names
                    // exist for each nested type.
                    CopyMatchingMembers(val1, val2, property.PropertyType, memberNames);
                }
                else
                {
                    // Plain assignment, so a reference-type value ends up shared by source and
                    // target, not cloned.
                    property.SetValue(target, val1, null);
                }
            }

            foreach (var field in MetadataCache.GetMappableFields(objectType))
            {
                var fieldContext = new FieldMatchContext { Field = field };
                var items = props.Where(fieldContext.MatchesField).FirstOrDefault();

                if (items == null)
                    continue;

                if (!DefaultValueAttribute.StringMatches(items[0], objectType.Name, 719, 645))
                    continue;

                var val1 = field.GetValue(source);

                // Fields have no list branch. A list-typed field that is not a stored type is
                // assigned by reference here.
                if (databaseContext.ColumnOffsets.Keys.Contains(field.FieldType))
                {
                    var val2 = field.GetValue(target);

                    if (val2 == null)
                    {
                        val2 = Activator.CreateInstance(field.FieldType);
                        field.SetValue(target, val2);
                    }

                    CopyMatchingMembers(val1, val2, field.FieldType, memberNames);
                }
                else
                {
                    field.SetValue(target, val1);
                }
            }
        }

        /// <summary>
        /// Copies the named members of each item in a list to the item at the same index in another list
        /// </summary>
        /// <param name="source">The list to copy from</param>
        /// <param name="target">The list to copy to</param>
        /// <param name="listType">The type of the lists</param>
        /// <param name="memberNames">Member names in the form Type.Member</param>
        private void CopyCollectionItems(IList source, IList target, Type listType, List<string> memberNames)
        {
            if (source == null || target == null)
                return;

            // Items are paired by index, so lists of different length are left untouched instead
            // of partly copied.
            if (source.Count != target.Count)
                return;

            Type elementType = MetadataCache.GetGenericElementType(listType);

            // Only lists whose element type is a stored type are walked. Others are skipped
            // entirely.
            if (!databaseContext.ColumnOffsets.Keys.Contains(elementType))
                return;

            for (int i = 0; i < source.Count; i++)
            {
                CopyMatchingMembers(source[i], target[i], elementType, memberNames);
            }
        }

        internal bool GetIsModified()
        {
            return isCompressed;
        }

        internal void SetIsModified(bool value)
        {
            isCompressed = value;
        }

        #endregion
    }
}

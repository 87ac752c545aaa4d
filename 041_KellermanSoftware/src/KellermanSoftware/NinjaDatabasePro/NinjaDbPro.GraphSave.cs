using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Indexing;

namespace KellermanSoftware.NinjaDatabasePro
{
    public sealed partial class NinjaDbPro : IDisposable
    {
        /// <summary>
        /// Saves an object and, breadth-first, the objects its [ForeignKey] fields and properties
        /// reach. Each object is validated, saved once (insert or update by its key) and linked to
        /// the object it was reached from: for a Child member the owner is the parent, for a
        /// Parent member the owner is the child.
        /// </summary>
        private T SaveObject<T>(T value) where T : class, new()
        {
            EnsureDatabaseOpen();

            var queue = new Queue<FieldDescriptor>();
            var done = new List<FieldDescriptor>();

            var root = new FieldDescriptor();
            root.SetMetadataValue(value);
            root.SetValueType(typeof(T));
            queue.Enqueue(root);

            while (queue.Count > 0)
            {
                var descriptor = queue.Dequeue();
                object item = descriptor.GetMetadataValue();

                if (item == null)
                {
                    continue;
                }

                // An object reached twice (a child pointing back at its parent) is saved once and
                // only linked again.
                var saved = done.FirstOrDefault(d => d.GetMetadataValue() == item);

                if (saved != null)
                {
                    LinkToOwner(descriptor, saved, done);
                    continue;
                }

                ValidateValue(descriptor.GetValueType(), item);
                RegisterTypeInSchema(descriptor.GetValueType());
                SaveEntity(descriptor);
                done.Add(descriptor);
                LinkToOwner(descriptor, descriptor, done);

                foreach (var field in GetForeignKeyFields(descriptor.GetValueType()))
                {
                    EnqueueRelatedEntities(queue, field.Key.GetValue(item), field.Key.FieldType, field.Value, descriptor.GetValueType(), item);
                }

                foreach (var property in GetForeignKeyProperties(descriptor.GetValueType()))
                {
                    EnqueueRelatedEntities(queue, property.Key.GetValue(item, null), property.Key.PropertyType, property.Value, descriptor.GetValueType(), item);
                }
            }

            return value;
        }

        /// <summary>
        /// Writes the link mark between a saved object and the owner it was reached from, unless
        /// the page index already holds it.
        /// </summary>
        private void LinkToOwner(FieldDescriptor descriptor, FieldDescriptor saved, List<FieldDescriptor> done)
        {
            if (!descriptor.GetRelationship().HasValue)
            {
                return;
            }

            var owner = done.FirstOrDefault(d => d.GetMetadataValue() == descriptor.GetCachedValue());

            if (owner == null)
            {
                return;
            }

            bool ownerIsParent = descriptor.GetRelationship().Value == Relationship.Child;
            var parent = ownerIsParent ? owner : saved;
            var child = ownerIsParent ? saved : owner;

            int parentTable = context.TypeIds[parent.GetValueType()];
            int childTable = context.TypeIds[child.GetValueType()];
            long parentKey = parent.GetOffset();
            long childKey = child.GetOffset();

            var pageIndex = GetOrLoadPageIndex(storageStream);

            if (pageIndex.GetKeyReferences().Any(r => r.GetParent().GetSlot() == parentTable && r.GetParent().GetRowCount() == childTable
                                                     && r.GetParent().GetOffset() == parentKey && r.GetParent().GetSize() == childKey))
            {
                return;
            }

            if (!context.RelatedTypes.ContainsKey(parentTable))
            {
                context.RelatedTypes.Add(parentTable, new List<int>());
            }

            if (!context.RelatedTypes[parentTable].Contains(childTable))
            {
                context.RelatedTypes[parentTable].Add(childTable);
                context.RequiresRewrite = true;
            }

            long parentPosition = pageIndex.FindPosition(parentTable, parentKey) ?? parent.GetPosition();
            long childPosition = pageIndex.FindPosition(childTable, childKey) ?? child.GetPosition();

            WriteRangeRecord(storageStream, parentTable, childTable, parentKey, childKey, parentPosition, childPosition);
        }

        /// <summary>
        /// The persisted fields of a type, for the schema definitions.
        /// </summary>
        internal static IEnumerable<FieldInfo> GetTypeFields(Type type)
        {
            return GetCachedFields(type);
        }

        /// <summary>
        /// The persisted properties of a type, for the schema definitions.
        /// </summary>
        internal static IEnumerable<PropertyInfo> GetTypeProperties(Type type)
        {
            return GetCachedProperties(type);
        }
    }
}

/*
 * Holds a target object together with the position, field, property and optional limit of one
 * member, all set once through the constructor. Position, field and limit are kept together in a
 * MemberStore.MemberRecord, while the target and property have their own fields. Only the target
 * can be replaced afterwards, because every other setter is private. The nested DecodeState struct
 * groups a queue of MemberMapping entries with a list of result objects.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.InteropServices;

namespace Serialization.Internal
{
    /// <summary>
    /// Holds a target object together with the member being processed on it
    /// </summary>
    internal sealed class MemberCache
    {
        private object target;
        private PropertyInfo property;
        /// <summary>
        /// Created when the object is made, so the constructor's setters for position, field and
        /// limit have a record to write into.
        /// </summary>
        private MemberStore.MemberRecord record = new MemberStore.MemberRecord();

        /// <summary>
        /// Every argument is stored as given, with no checks; a null limit stays null and is
        /// returned as null by GetLimit.
        /// </summary>
        public MemberCache(object target, int position, FieldInfo field, PropertyInfo property, int? limit)
        {
            SetTarget(target);
            SetPosition(position);
            SetField(field);
            SetProperty(property);
            SetLimit(limit);
        }

        public object GetTarget()
        {
            return target;
        }

        /// <summary>
        /// This is the only public setter, so the target can be swapped while position, field,
        /// property and limit keep their constructor values.
        /// </summary>
        public void SetTarget(object value)
        {
            target = value;
        }

        public int GetPosition()
        {
            return record.Position;
        }

        private void SetPosition(int value)
        {
            record.Position = value;
        }

        public FieldInfo GetField()
        {
            return record.Field;
        }

        private void SetField(FieldInfo value)
        {
            record.Field = value;
        }

        public PropertyInfo GetProperty()
        {
            return property;
        }

        private void SetProperty(PropertyInfo value)
        {
            property = value;
        }

        public int? GetLimit()
        {
            return record.Limit;
        }

        private void SetLimit(int? value)
        {
            record.Limit = value;
        }

        /// <summary>
        /// Auto layout lets the runtime choose the order of the two fields, since the struct's
        /// memory layout is not fixed.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        internal struct DecodeState
        {
            internal Queue<MemberMapping> pending;
            internal List<object> results;
        }
    }
}

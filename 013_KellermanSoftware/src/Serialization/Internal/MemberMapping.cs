/*
 * Describes one member by its ordinal, member type, field, property and an optional bound, all
 * passed to the constructor. The ordinal, member type, property and bound are kept in a
 * SerializerException.ExceptionDetails value, and the FieldInfo is kept in its own field. Only the
 * member type has a public setter, so it is the one value that can change after construction.
 * Three nested holder classes carry plain data with no logic: an isolated storage file with a slot
 * number, a count with a payload, and a single Type.
 */
using System;
using System.IO.IsolatedStorage;
using System.Reflection;
using TortaliaSoftware.Serialization;

namespace Serialization.Internal
{
    /// <summary>
    /// Describes how a member maps onto a type, with its ordinal and optional bound
    /// </summary>
    internal sealed class MemberMapping
    {
        private FieldInfo field;
        /// <summary>
        /// Holds every constructor value except the FieldInfo, so each getter except GetFieldInfo
        /// reads from here.
        /// </summary>
        private SerializerException.ExceptionDetails details;

        public MemberMapping(int ordinal, Type memberType, FieldInfo field, PropertyInfo property, int? bound)
        {
            SetOrdinal(ordinal);
            SetMemberType(memberType);
            SetFieldInfo(field);
            SetPropertyInfo(property);
            SetBound(bound);
        }

        public int GetOrdinal()
        {
            return details.Ordinal;
        }

        private void SetOrdinal(int value)
        {
            details.Ordinal = value;
        }

        public Type GetMemberType()
        {
            return details.MemberType;
        }

        /// <summary>
        /// Unlike the other setters this one is public, so the member type can be replaced after
        /// construction.
        /// </summary>
        public void SetMemberType(Type value)
        {
            details.MemberType = value;
        }

        public FieldInfo GetFieldInfo()
        {
            return field;
        }

        private void SetFieldInfo(FieldInfo value)
        {
            field = value;
        }

        public PropertyInfo GetPropertyInfo()
        {
            return details.Property;
        }

        private void SetPropertyInfo(PropertyInfo value)
        {
            details.Property = value;
        }

        public int? GetBound()
        {
            return details.Bound;
        }

        private void SetBound(int? value)
        {
            details.Bound = value;
        }

        /// <summary>
        /// Pairs an isolated storage file with an unsigned slot number; callers write both internal
        /// fields directly.
        /// </summary>
        internal sealed class StorageHandle
        {
            internal IsolatedStorageFile storage;
            internal uint slot;

            internal StorageHandle()
            {
            }
        }

        /// <summary>
        /// Groups an integer count with an untyped payload, both set directly by callers.
        /// </summary>
        internal sealed class ValueHolder
        {
            internal int count;
            internal object payload;

            internal ValueHolder()
            {
            }
        }

        /// <summary>
        /// Wraps a single Type in a reference object that callers fill in directly.
        /// </summary>
        internal sealed class TypeHolder
        {
            internal Type type;

            internal TypeHolder()
            {
            }
        }
    }
}

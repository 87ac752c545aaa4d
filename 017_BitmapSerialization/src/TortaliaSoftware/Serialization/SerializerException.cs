/*
 * Declares the exception that the serializer throws for bad stream data, optionally wrapping an
 * inner exception. It also holds a nested record with a value, a property and an optional index.
 */
using System;
using System.Reflection;
using System.Windows;
using System.IO.IsolatedStorage;
using System.Runtime.CompilerServices;

namespace TortaliaSoftware.Serialization
{
    public class SerializerException:Exception
    {
        public SerializerException(string message)
            : base(message)
        {
        }

        public SerializerException(string message, Exception innerException)
            : base(message, innerException)
        { }

        internal sealed class MemberBinding
        {
            internal object Value;
            internal PropertyInfo Property;
            internal int? Index;
        }
    }
}

/*
 * Imports a list of records from XML into the database while holding its access lock. It also
 * defines an exception whose Message is a formatted caption, plus internal helpers. Each helper
 * makes one reflection, async-builder, regex, split, format or Base64 call, but only when its two
 * key arguments XOR to a fixed constant.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Serialization;
using KellermanSoftware.Caching;

namespace KellermanSoftware.NinjaWinRTDatabase
{
    /// <summary>
    /// Professional version of the WinRT Compatible Database
    /// </summary>
    public sealed partial class NinjaDbPro : IDisposable
    {
        public async Task DeserializeFromXMLAsync<T>(string xml) where T : class, new()
        {
            // The lock scope covers both parsing and insertion, so no other operation using this
            // lock can run between them.
            using (var cLock = accessLock.CreateScope())
            {
                var results = new List<T>();

                XmlSerializer xmlSerializer;
                // With DTD processing prohibited, a document carrying a DOCTYPE makes the reader
                // throw before anything is inserted.
                using (StringReader reader = new StringReader(xml))
                using (XmlReader xmlReader = XmlReader.Create(reader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit }))
                {
                    // The serializer is built for List<T>, so the XML root must match what
                    // XmlSerializer expects for a list of T; the empty list above only supplies
                    // that type and is then replaced.
                    xmlSerializer = new XmlSerializer(results.GetType());

                    results = (List<T>)xmlSerializer.Deserialize(xmlReader);
                }

                // The modified flag is raised for the insert and cleared in finally, so it is
                // false again even if InsertManyAsync throws; the insert gets
                // CancellationToken.None and cannot be cancelled.
                try
                {
                    SetIsModified(true);
                    await InsertManyAsync(results, CancellationToken.None).ConfigureAwait(false);
                }
                finally
                {
                    SetIsModified(false);
                }
            }
        }

        internal sealed class SchemaContext
        {
            /// <summary>
            /// Both fields are still null after construction and must be assigned by whoever
            /// creates the context.
            /// </summary>
            internal List<SchemaClass> Schemas;
            internal NinjaDbPro Database;

            internal SchemaContext()
            {
            }
        }
    }

    public sealed class NinjaDbProException : Exception
    {
        /// <summary>
        /// Holds the formatted text that Message returns instead of the base Exception message.
        /// </summary>
        private SqlScriptBuilder.CaptionHolder captionHolder;

        /// <summary>
        /// Gets a message that describes the current exception.
        /// </summary>
        public override String Message
        {
            get
            {
                return this.captionHolder.Caption;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="NinjaDbProException"/> class.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="formatArguments">The format arguments.</param>
        public NinjaDbProException(String message, params Object[] formatArguments)
        {
            // Formatting happens once here, so a format string that refers to more arguments than
            // were passed throws FormatException from the constructor.
            this.captionHolder.Caption = String.Format(message, formatArguments);
        }

        [SecuritySafeCritical]
        internal static void SetPropertyValue<T0, T1, T2>(T0 propertyInfo, T1 target, T2 value, object[] index, short key1, short key2) where T0 : PropertyInfo
        {
            // The property is set only when key1 XOR key2 equals 42, for example 40 and 2 (101000
            // XOR 000010 = 101010); any other pair silently does nothing.
            if ((key1 ^ key2) - 42 == 0)
            {
                propertyInfo.SetValue(target, value, index);
            }
        }

        [SecuritySafeCritical]
        internal static void AttachStateMachine<T>(ref AsyncTaskMethodBuilder builder, T stateMachine, short key1, short key2) where T : IAsyncStateMachine
        {
            // Same pattern with target 5: for example, 4 and 1 attach the state machine.
            if ((key1 ^ key2) - 5 == 0)
            {
                builder.SetStateMachine(stateMachine);
            }
        }

        [SecuritySafeCritical]
        internal static void SetBuilderException<T>(ref AsyncTaskMethodBuilder builder, T exception, short key1, char key2) where T : Exception
        {
            // Only a pair whose XOR is 81 passes the exception to the builder; otherwise it is
            // dropped.
            if ((key1 ^ key2) - 81 == 0)
            {
                builder.SetException(exception);
            }
        }

        [SecuritySafeCritical]
        internal static string EscapeForRegex<T>(T value, short key1, short key2)
            where T : class
        {
            if (value == null) return null;
            // Null input and a key mismatch both return null, so callers cannot tell them apart; a
            // T other than string fails the cast with InvalidCastException.
            if ((key1 ^ key2) - 5 != 0) return null;
            return Regex.Escape((string)(object)value);
        }

        [SecuritySafeCritical]
        internal static string[] SplitString<T>(T value, char[] separator, short key1, char key2) where T : class
        {
            if (value == null) return null;
            // Needs key1 XOR key2 to equal 120.
            if ((key1 ^ key2) - 120 != 0) return null;
            return ((string)(object)value).Split(separator);
        }

        [SecuritySafeCritical]
        internal static string FormatString<T0, T1>(T1 format, T0 argument, int key1, char key2)
            where T1 : class
        {
            if (format == null) return null;
            // XOR is commutative, so swapping the operands does not change the check against 101.
            if ((key2 ^ key1) - 101 != 0) return null;

            return string.Format((string)(object)format, (object)argument);
        }

        [SecuritySafeCritical]
        internal static byte[] DecodeBase64<T>(T value, int key1, int key2)
            where T : class
        {
            if (value == null) return null;
            if ((key1 ^ key2) - 95 != 0) return null;

            // Input that is not valid Base64 makes Convert.FromBase64String throw FormatException.
            return Convert.FromBase64String((string)(object)value);
        }
    }
}

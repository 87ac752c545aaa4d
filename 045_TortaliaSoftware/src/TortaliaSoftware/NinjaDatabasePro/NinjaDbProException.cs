/*
 * Exception whose text is composed once at construction with string.Format and returned by the
 * overridden Message.
 */
using System;
using System.Resources;
using System.Runtime.InteropServices;

namespace TortaliaSoftware.NinjaDatabasePro {
    public sealed class NinjaDbProException : Exception {
        readonly string message;

        public override string Message {
            get { return this.message; }
        }


        /// <summary>
        /// A placeholder index beyond formatArguments makes string.Format throw FormatException
        /// here instead of producing this exception.
        /// </summary>
        public NinjaDbProException(string message, params object[] formatArguments) {
            this.message = string.Format(message, formatArguments);
        }

        /// <summary>
        /// Groups a block kind with an offset and length.
        /// </summary>
        internal sealed class RecordLocation {
            internal global::Caching.BlockKind source;
            internal long offset;
            internal long length;

            internal RecordLocation() {
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct TypeReference {
            internal Type targetType;
        }

    }

  
}

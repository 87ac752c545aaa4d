/*
 * Describes one stored record by its ordinal, byte offset and size, all set once in the
 * constructor through private setters. Ordinal and Size are kept in a cursor object's index and
 * offset fields, while Offset has a field of its own. The helpers bridge Windows Runtime async
 * actions and buffers to .NET tasks and byte arrays behind the same two-key check. The nested
 * RelationInfo class only holds fields.
 */
namespace KellermanSoftware.Caching
{
    #region Using Directives

    using System;
    using System.Runtime.InteropServices.WindowsRuntime;
    using System.Security;
    using System.Threading.Tasks;
    using KellermanSoftware.NinjaWinRTDatabase;
    using Windows.Foundation;
    using Windows.Storage.Streams;

    #endregion

#pragma warning disable 1591

    internal sealed class RecordHeader
    {
        private long recordOffset;
        /// <summary>
        /// Backs Ordinal and Size, so they are kept on this cursor rather than in fields of their
        /// own.
        /// </summary>
        private KellermanSoftware.NinjaWinRTDatabase.Table.Cursor cursor = new KellermanSoftware.NinjaWinRTDatabase.Table.Cursor();

        #region Constructor
        public RecordHeader(int ordinal, long offset, long size)
        {
            this.Ordinal = ordinal;
            this.Offset = offset;
            this.Size = size;
        }
        #endregion

        #region Properties
        public int Ordinal
        {
            get
            {
                return this.cursor.index;
            }
            private set
            {
                this.cursor.index = value;
            }
        }

        public long Offset
        {
            get
            {
                return this.recordOffset;
            }
            private set
            {
                this.recordOffset = value;
            }
        }

        public long Size
        {
            get
            {
                // Size is read from the cursor's offset field, not from recordOffset, which backs
                // Offset.
                return this.cursor.offset;
            }
            private set
            {
                this.cursor.offset = value;
            }
        }
        #endregion

        #region Helpers
        [SecuritySafeCritical]
        internal static Task WrapActionAsTask<T0>(T0 action, short key1, char key2) where T0 : IAsyncAction
        {
            if (((key1 ^ key2) - 19) != 0)
            {
                return null;
            }
            // AsTask turns the Windows Runtime action into a Task that can be awaited or waited
            // on.
            return ((IAsyncAction)action).AsTask();
        }

        [SecuritySafeCritical]
        internal static IBuffer ToBuffer(byte[] data, int offset, int count, short key1, int key2)
        {
            if (((key1 ^ key2) - 79) != 0)
            {
                return null;
            }
            // The buffer covers count bytes starting at offset: offset 4 and count 8 cover bytes 4
            // through 11. A range past the end of the array throws.
            return data.AsBuffer(offset, count);
        }

        [SecuritySafeCritical]
        internal static void WaitForTask<T0>(T0 task, int key1, short key2) where T0 : Task
        {
            // Wait blocks the calling thread. If the task faults, the failure comes back wrapped
            // in an AggregateException.
            if (((key1 ^ key2) - 82) == 0)
            {
                ((Task)task).Wait();
            }
        }
        #endregion

        internal sealed class RelationInfo
        {
            internal Type ModelType;
            internal Relationship? Relation;
            internal Type ElementType;
            internal object DefaultValue;
            internal long Length;
            internal RelationInfo()
            {
            }
        }
    }

#pragma warning restore 1591
}

/*
 * Wraps a file stream behind a storage-stream interface and defines two plain holders of per-field
 * and per-page values. FileStorageStream opens the file in its constructor and passes each read,
 * write, seek and size query straight to the FileStream kept in its holder object. FieldDescriptor
 * keeps some values in its own fields and others (the metadata item, value type, declaring type
 * and flag) inside a TypeMapping it creates for itself. PageHeader takes all its values in its
 * constructor; slot, row count, offset and size have private setters, while revision and timestamp
 * can be changed later.
 */
using System;
using System.IO;


namespace Indexing
{
    internal sealed class FileStorageStream : KellermanSoftware.NinjaDatabasePro.IStorageStream, IDisposable
    {
        public FileStorageStream(string path, FileMode mode, FileAccess access)
        {
            // Field initializers run before the constructor body, so holder already exists when
            // the stream is assigned. The FileStream constructor throws if the path or the mode
            // and access combination is invalid, and then no stream is stored.
            holder.stream = new FileStream(path, mode, access);
        }

        private KellermanSoftware.NinjaDatabasePro.Field.FileStreamHolder holder = new KellermanSoftware.NinjaDatabasePro.Field.FileStreamHolder();

        public void Write(byte[] buffer, int offset, int count)
        {
            holder.stream.Write(buffer, offset, count);
        }

        /// <summary>
        /// Returns how many bytes were actually read, which can be fewer than count and is 0 at end
        /// of file. BaseStorageLogic.CopyStream relies on that 0 to stop its copy loop.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count)
        {
            return holder.stream.Read(buffer, offset, count);
        }

        public void Flush()
        {
            holder.stream.Flush();
        }

        public void Close()
        {
            // Buffered writes are flushed explicitly before the underlying stream is closed.
            holder.stream.Flush();
            holder.stream.Close();
        }

        public long Seek(long offset, SeekOrigin origin)
        {
            return holder.stream.Seek(offset, origin);
        }

        public void WriteByte(byte value)
        {
            holder.stream.WriteByte(value);
        }

        /// <summary>
        /// Returns the byte as 0 to 255, or -1 at end of file, which is why the result is an int
        /// and not a byte.
        /// </summary>
        public int ReadByte()
        {
            return holder.stream.ReadByte();
        }

        public long Position
        {
            get
            {
                return holder.stream.Position;
            }
        }

        public long Length
        {
            get
            {
                return holder.stream.Length;
            }
        }

        /// <summary>
        /// Disposes the FileStream directly without calling Close first. Disposing a FileStream
        /// that is already closed does not throw, so Dispose may follow Close.
        /// </summary>
        public void Dispose()
        {
            holder.stream.Dispose();
        }

        /// <summary>
        /// Pairs a stream offset with the time it was recorded.
        /// </summary>
        internal sealed class StreamCheckpoint
        {
            internal long offset;
            internal DateTime timestamp;
        }

    }
}


namespace Indexing
{
    /// <summary>
    /// Holds the values describing one field: raw bytes, an optional relationship, a cached value,
    /// two positions, and metadata kept in a TypeMapping.
    /// </summary>
    internal sealed class FieldDescriptor : IColumnDescriptor
    {
        private byte[] payload;
        /// <summary>
        /// Nullable, so "no relationship" is stored as null and not as a default enum value.
        /// </summary>
        private Nullable<KellermanSoftware.NinjaDatabasePro.Relationship> relationship;
        private Object cachedValue;
        private long offset;
        private long position;

        [System.Runtime.CompilerServices.SpecialName]
        public byte[] GetPayload()
        {
            return payload;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPayload(byte[] value)
        {
            payload = value;
        }

        /// <summary>
        /// Created along with each descriptor, so the metadata getters and setters below never
        /// reach a null mapping.
        /// </summary>
        private KellermanSoftware.NinjaDatabasePro.NinjaDbProException.TypeMapping metadata = new KellermanSoftware.NinjaDatabasePro.NinjaDbProException.TypeMapping();

        [System.Runtime.CompilerServices.SpecialName]
        public Object GetMetadataValue()
        {
            return this.metadata.Item;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetMetadataValue(Object value)
        {
            this.metadata.Item = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Type GetValueType()
        {
            // The value type is stored as the mapping's FirstType, and the declaring type as its
            // SecondType.
            return this.metadata.FirstType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetValueType(Type valueType)
        {
            this.metadata.FirstType = valueType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Nullable<KellermanSoftware.NinjaDatabasePro.Relationship> GetRelationship()
        {
            return relationship;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetRelationship(Nullable<KellermanSoftware.NinjaDatabasePro.Relationship> value)
        {
            relationship = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Type GetMetadataDeclaringType()
        {
            return this.metadata.SecondType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetMetadataDeclaringType(Type declaringType)
        {
            this.metadata.SecondType = declaringType;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public Object GetCachedValue()
        {
            return cachedValue;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetCachedValue(Object value)
        {
            cachedValue = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetOffset()
        {
            return offset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetOffset(long value)
        {
            offset = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetPosition()
        {
            return position;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetPosition(long value)
        {
            position = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public bool GetFlag()
        {
            // The flag is stored as the mapping's IsResolved, not in a field of this class.
            return this.metadata.IsResolved;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetFlag(bool value)
        {
            this.metadata.IsResolved = value;
        }

    }
}


namespace Indexing
{
    internal sealed partial class PageHeader
    {
        private int slot;
        private long timestamp;
        /// <summary>
        /// Row count, offset, size and revision are stored in this HeaderFields object; slot and
        /// timestamp are kept directly on the header.
        /// </summary>
        private FreeSpaceManager.HeaderFields header = new FreeSpaceManager.HeaderFields();

        /// <summary>
        /// Revision and timestamp default to 0 when they are omitted, e.g. new PageHeader(3, 10,
        /// 4096, 512) gives slot 3, 10 rows, offset 4096, size 512, revision 0, timestamp 0.
        /// </summary>
        public PageHeader(int slot, int rowCount, long offset, long size, long revision = 0L, long timestamp = 0L)
        {
            SetSlot(slot);
            SetRowCount(rowCount);
            SetOffset(offset);
            SetSize(size);
            SetRevision(revision);
            SetTimestamp(timestamp);
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetSlot()
        {
            return slot;
        }

        /// <summary>
        /// Private, so the slot can only change inside the class, which sets it in the constructor;
        /// the same applies to row count, offset and size.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        private void SetSlot(int value)
        {
            slot = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public int GetRowCount()
        {
            return this.header.RowCount;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetRowCount(int value)
        {
            this.header.RowCount = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetOffset()
        {
            return this.header.Offset;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetOffset(long value)
        {
            this.header.Offset = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetSize()
        {
            return this.header.Size;
        }

        [System.Runtime.CompilerServices.SpecialName]
        private void SetSize(long value)
        {
            this.header.Size = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetRevision()
        {
            return this.header.Revision;
        }

        /// <summary>
        /// Public, unlike the setters above, so callers can change the revision after construction.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public void SetRevision(long value)
        {
            this.header.Revision = value;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public long GetTimestamp()
        {
            return this.timestamp;
        }

        [System.Runtime.CompilerServices.SpecialName]
        public void SetTimestamp(long value)
        {
            this.timestamp = value;
        }

    }
}

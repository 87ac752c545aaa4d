/*
 * Implements the storage-stream contract entirely in memory by passing every read, write, seek,
 * flush and length query to one private MemoryStream. The path, mode and access arguments are
 * ignored, so each instance starts empty and its bytes are gone once it is disposed. A nested
 * class only groups column fields and has no behaviour.
 */
using System;
using System.IO;
using System.Reflection;
using KellermanSoftware.NinjaDatabasePro;

namespace Indexing;
internal sealed class MemoryStorageStream : IStorageStream, IDisposable
{
	private readonly MemoryStream stream;

	public MemoryStorageStream(string path, FileMode mode, FileAccess access)
	{
		stream = new MemoryStream();
	}

	public void Write(byte[] buffer, int offset, int count)
	{
		stream.Write(buffer, offset, count);
	}

	public int Read(byte[] buffer, int offset, int count)
	{
		return stream.Read(buffer, offset, count);
	}

	public void Flush()
	{
		stream.Flush();
	}

	public void Close()
	{
		// Flush runs before Close so the wrapped stream is flushed even when a caller only closes
		// it.
		stream.Flush();
		stream.Close();
	}

	public long Seek(long offset, SeekOrigin origin)
	{
		return stream.Seek(offset, origin);
	}

	public void WriteByte(byte value)
	{
		stream.WriteByte(value);
	}

	public int ReadByte()
	{
		return stream.ReadByte();
	}

	public long Position => stream.Position;

    public long Length => stream.Length;

    public void Dispose()
	{
		stream.Dispose();
	}

	internal sealed class ColumnState
	{
		internal byte[] data;

		internal object value;

		internal long offset;

		internal Relationship? relationship;

		internal Type valueType;

		internal object defaultValue;

		internal long length;

		internal FieldInfo field;

		internal ColumnState()
		{
		}
	}
}

/*
 * A minimal stream contract: read and write by buffer or byte, seek, flush, position, length and
 * close.
 */
using System;
using System.IO;

namespace TortaliaSoftware.NinjaDatabasePro
{
  public interface IStorageStream : IDisposable
  {
    long Position { get; }

    long Length { get; }

    void Write(byte[] buffer, int offset, int count);

    int Read(byte[] buffer, int offset, int count);

    void Flush();

    long Seek(long offset, SeekOrigin origin);

    void WriteByte(byte value);

    int ReadByte();

    void Close();
  }
}

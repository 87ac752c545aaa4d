/*
 * Describes a disposable stream with async reads and writes of buffers and single bytes, flushing,
 * whole-content reads, and synchronous Seek alongside Position and Length.
 */
using System;
using System.Threading.Tasks;

namespace TortaliaSoftware.NinjaWinRTDatabase.Storages
{
    /// <summary>
    ///     A stream opened by a storage
    /// </summary>
    public interface IStorageStream : IDisposable
    {
        Task WriteAsync(byte[] buffer, int offset, int count);

        Task<int> ReadAsync(byte[] buffer, int offset, int count);

        Task FlushAsync();

        void Seek(long position);

        Task WriteByteAsync(byte value);

        Task<byte> ReadByteAsync();

        Task<byte[]> ReadAllBytesAsync();

        long Position { get; }

        long Length { get; }
    }
}

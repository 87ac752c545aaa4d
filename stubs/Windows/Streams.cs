// Stand-in for Windows.Storage.Streams (IBuffer/Buffer, IRandomAccessStream over a FileStream, InputStreamOptions)
// and System.Runtime.InteropServices.WindowsRuntime.WindowsRuntimeBufferExtensions (AsBuffer, ToArray).
using System;
using System.IO;
using System.Threading.Tasks;
using Windows.Foundation;

namespace Windows.Storage.Streams
{
    public interface IBuffer
    {
        uint Capacity { get; }
        uint Length { get; set; }
    }

    /// <summary>A buffer over a byte array (a segment of it from offset, Capacity bytes).</summary>
    public sealed class Buffer : IBuffer
    {
        internal readonly byte[] Data;
        internal readonly int Offset;

        public Buffer(uint capacity) : this(new byte[capacity], 0, capacity, 0) { }

        internal Buffer(byte[] data, int offset, uint capacity, uint length)
        {
            Data = data;
            Offset = offset;
            Capacity = capacity;
            Length = length;
        }

        public uint Capacity { get; }
        public uint Length { get; set; }
    }

    public enum InputStreamOptions : uint
    {
        None = 0,
        Partial = 1,
        ReadAhead = 2
    }

    public interface IRandomAccessStream : IDisposable
    {
        ulong Size { get; set; }
        ulong Position { get; }
        void Seek(ulong position);
        IAsyncOperation<bool> FlushAsync();
        IAsyncOperation<uint> WriteAsync(IBuffer buffer);
        IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options);
    }

    /// <summary>An IRandomAccessStream over a FileStream.</summary>
    internal sealed class FileRandomAccessStream : IRandomAccessStream
    {
        private readonly FileStream _stream;

        internal FileRandomAccessStream(FileStream stream) { _stream = stream; }

        public ulong Size
        {
            get { return (ulong)_stream.Length; }
            set { _stream.SetLength((long)value); }
        }

        public ulong Position => (ulong)_stream.Position;

        public void Seek(ulong position) { _stream.Position = (long)position; }

        public IAsyncOperation<bool> FlushAsync()
        {
            return AsyncInfo.Run(async () => { await _stream.FlushAsync().ConfigureAwait(false); return true; });
        }

        public IAsyncOperation<uint> WriteAsync(IBuffer buffer)
        {
            var b = (Buffer)buffer;
            return AsyncInfo.Run(async () =>
            {
                await _stream.WriteAsync(b.Data, b.Offset, (int)b.Length).ConfigureAwait(false);
                return b.Length;
            });
        }

        public IAsyncOperation<IBuffer> ReadAsync(IBuffer buffer, uint count, InputStreamOptions options)
        {
            var b = (Buffer)buffer;
            return AsyncInfo.Run<IBuffer>(async () =>
            {
                // The options argument is ignored. This stub always loops until count bytes
                // (capped at Capacity) are read or the file ends, which is what Windows does for
                // InputStreamOptions.None. With Partial, Windows instead completes as soon as some
                // bytes are available.
                int want = (int)Math.Min(count, b.Capacity);
                int total = 0;
                while (total < want)
                {
                    int read = await _stream.ReadAsync(b.Data, b.Offset + total, want - total).ConfigureAwait(false);
                    if (read == 0) break;
                    total += read;
                }
                b.Length = (uint)total;
                return b;
            });
        }

        public void Dispose() { _stream.Dispose(); }
    }
}

namespace System.Runtime.InteropServices.WindowsRuntime
{
    using global::Windows.Storage.Streams;

    public static class WindowsRuntimeBufferExtensions
    {
        public static IBuffer AsBuffer(this byte[] source)
        {
            return new global::Windows.Storage.Streams.Buffer(source, 0, (uint)source.Length, (uint)source.Length);
        }

        public static IBuffer AsBuffer(this byte[] source, int offset, int length)
        {
            return new global::Windows.Storage.Streams.Buffer(source, offset, (uint)length, (uint)length);
        }

        public static byte[] ToArray(this IBuffer source)
        {
            var b = (global::Windows.Storage.Streams.Buffer)source;
            var result = new byte[b.Length];
            Array.Copy(b.Data, b.Offset, result, 0, result.Length);
            return result;
        }
    }
}

/*
 * Passes bytes from a writing thread to a reading thread through a queue of copied chunks, so data
 * read from one server can be streamed to another. Write queues a copy and sets an event. Read
 * waits on that event, drains as many chunks as fit, and resets the event once the queue is empty.
 * The queue object is also the lock both sides take, and the length given to the constructor
 * decides when reading ends.
 */
namespace KellermanSoftware.NetFtpLibrary
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Threading;

    /// <summary>
    /// Allows for streaming between servers.
    /// </summary>
    internal class SiteToSiteStream : Stream
    {
        readonly long _length;
        long _position;

        /// <summary>
        /// Number of bytes of the chunk at the head of the queue that Read has already returned.
        /// </summary>
        int _bufferOffset;

        readonly ManualResetEvent _dataIsReadyEvent = new ManualResetEvent(false);

        readonly Queue<byte[]> _bufferQueue = new Queue<byte[]>();

        public SiteToSiteStream(long length)
        {
            _length = length;
        }

        public override void Flush()
        {
            throw new NotSupportedException();
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            if (_length == 0)
            {
                return 0;
            }

            // Once _position reaches the constructor's length, Read reports end of stream without
            // waiting, even if more chunks were written.
            if (_position + 1 > _length)
            {
                return 0;
            }

            // ReadTimeout is in milliseconds, and Timeout.Infinite waits forever. It starts at
            // zero, so until it is set a read finds no queued data and fails at once.
            if (!_dataIsReadyEvent.WaitOne(ReadTimeout))
            {
                throw new TimeoutException($"Waited {ReadTimeout} milliseconds");
            }

            if (!Monitor.TryEnter(_bufferQueue, ReadTimeout))
            {
                throw new TimeoutException($"Waited {ReadTimeout} milliseconds");
            }

            try
            {
                // read as much as possible from the buffer
                int totalBytesRead = 0;

                while (totalBytesRead < count && _bufferQueue.Count > 0)
                {
                    byte[] buf = _bufferQueue.Peek();
                    // With count 10 and chunks of 6 and 8 bytes queued, the first pass copies 6
                    // bytes and dequeues that chunk. The second pass copies 4 bytes and leaves
                    // _bufferOffset at 4, and Read returns 10.
                    int remainingBufferBytes = Math.Min(count - totalBytesRead, buf.Length - _bufferOffset);

                    Array.Copy(buf, _bufferOffset, buffer, offset + totalBytesRead, remainingBufferBytes);

                    if (remainingBufferBytes < buf.Length - _bufferOffset)
                    {
                        _bufferOffset += remainingBufferBytes;
                    }
                    else
                    {
                        _bufferQueue.Dequeue();
                        _bufferOffset = 0;
                    }

                    totalBytesRead += remainingBufferBytes;
                }

                if (_bufferQueue.Count == 0)
                {
                    // The reset happens under the lock, and Write sets the event while holding the
                    // same lock, so a chunk queued just after draining still wakes the next Read.
                    _dataIsReadyEvent.Reset();
                }

                _position += totalBytesRead;

                return totalBytesRead;
            }
            finally
            {
                Monitor.Exit(_bufferQueue);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // The chunk is copied before it is queued, so the caller can reuse its buffer as soon
            // as Write returns.
            byte[] tempBuffer = new byte[count];
            Array.Copy(buffer, offset, tempBuffer, 0, count);

            if (!Monitor.TryEnter(_bufferQueue, WriteTimeout))
            {
                throw new TimeoutException($"Waited {WriteTimeout} milliseconds");
            }

            try
            {
                _bufferQueue.Enqueue(tempBuffer);

                if (_bufferQueue.Count > 0)
                {
                    _dataIsReadyEvent.Set();
                }
            }
            finally
            {
                Monitor.Exit(_bufferQueue);
            }
        }

        public override bool CanRead => true;

        public override bool CanSeek => false;

        public override bool CanWrite => true;

        public override long Length => _length;

        public override long Position { get { return _position; } set { throw new NotSupportedException(); } }

        public override bool CanTimeout => true;

        public override int ReadTimeout { get; set; }

        public override int WriteTimeout { get; set; }

        /// <inheritdoc />
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                _dataIsReadyEvent.Dispose();
            }

            base.Dispose(disposing);
        }
    }
}

/*
 * In-memory pipe: one thread queues chunks with Write and another reads them back in order with
 * Read, both locking the shared chunk queue. A ManualResetEvent tells the reader that data is
 * queued and is reset once the queue is drained. The length given to the constructor marks where
 * Read reports end of stream, and Position counts only bytes read. Seeking, SetLength and setting
 * Position throw NotSupportedException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;

namespace TortaliaSoftware.NetSFtpLibrary
{
    /// <summary>
    /// Simple class for creating two file streams for Site to site file transfers
    /// </summary>
    class SiteToSiteStream : Stream
    {
        private readonly long _length;
        private long _position;
        /// <summary>
        /// Index into the chunk at the head of the queue where the next Read resumes copying.
        /// </summary>
        private int _bufferOffset;

        private readonly ManualResetEvent _dataIsReadyEvent = new ManualResetEvent(false);
        private readonly Queue<byte[]> _bufferQueue = new Queue<byte[]>();

        public SiteToSiteStream(long length)
        {
            this._length = length;
        }

        public override void Flush()
        {
            // no buffering, nothing to flush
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
            #region early out

            // With a length of 0, or once Position reaches Length, Read returns 0 without waiting;
            // length 10 and position 10 gives 10 + 1 > 10.
            if (this._length == 0)
                return 0;

            // when we reached the end of the stream, return 0 bytes
            if (this._position + 1 > this._length)
                return 0;
            #endregion

            // wait until some bytes have been written
            if (!this._dataIsReadyEvent.WaitOne(this.ReadTimeout))
                throw new TimeoutException(string.Format("Waited {0} milliseconds", this.ReadTimeout));

            // ReadTimeout and WriteTimeout are auto-properties starting at 0, so unless set, the
            // event wait and this lock attempt do not block and throw TimeoutException if not
            // immediately available.
            if (!Monitor.TryEnter(this._bufferQueue, this.ReadTimeout))
                throw new TimeoutException(string.Format("Waited {0} milliseconds", this.ReadTimeout));
            try
            {
                var totalBytesRead = 0;
                // Copies across as many queued chunks as needed to fill count. With chunks of 5
                // and 3 bytes and count 6, all 5 bytes are copied and that chunk dequeued, then 1
                // of the 3, leaving _bufferOffset at 1 and returning 6. With fewer queued bytes
                // than requested, it returns what is there.
                while (totalBytesRead < count && this._bufferQueue.Count > 0)
                {
                    byte[] bufferQueueElement = this._bufferQueue.Peek();

                    var remainingBytesToRead = count - totalBytesRead;
                    int bytesToRead = Math.Min(remainingBytesToRead, bufferQueueElement.Length - this._bufferOffset);

                    // copy from the internal buffer to the destination buffer
                    Array.Copy(bufferQueueElement, this._bufferOffset, buffer, offset + totalBytesRead, bytesToRead);

                    // move internal buffer offset
                    if (bytesToRead < bufferQueueElement.Length - this._bufferOffset)
                    {
                        this._bufferOffset += bytesToRead;
                    }
                    else
                    {
                        // remove buffer since we're done with it
                        this._bufferQueue.Dequeue();

                        // reset internal buffer offset
                        this._bufferOffset = 0;
                    }

                    // update bytes read
                    totalBytesRead += bytesToRead;
                }

                // Resetting only when the queue is empty makes the next Read wait for another
                // Write; Write sets the event under the same lock, so no write can slip in
                // between.
                if (this._bufferQueue.Count == 0)
                {
                    this._dataIsReadyEvent.Reset();
                }

                // Position advances only here, by the bytes actually read.
                this._position += totalBytesRead;

                return totalBytesRead;
            }
            finally
            {
                Monitor.Exit(this._bufferQueue);
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            // copy to temp buffer
            var bytes = new byte[count];
            // Copying into a new array lets the caller reuse its buffer as soon as Write returns.
            Array.Copy(buffer, offset, bytes, 0, count);

            if (!Monitor.TryEnter(this._bufferQueue, this.WriteTimeout))
                throw new TimeoutException(string.Format("Waited {0} milliseconds", this.WriteTimeout));
            try
            {
                this._bufferQueue.Enqueue(bytes);
                this._dataIsReadyEvent.Set();
            }
            finally
            {
                Monitor.Exit(this._bufferQueue);
            }
        }

        public override bool CanRead
        {
            get { return true; }
        }

        public override bool CanSeek
        {
            get { return false; }
        }

        public override bool CanWrite
        {
            get { return true; }
        }

        public override long Length
        {
            get { return this._length; }
        }

        public override long Position
        {
            get
            {
                return this._position;
            }
            set
            {
                throw new NotSupportedException();
            }
        }

        public override bool CanTimeout
        {
            get
            {
                return true;
            }
        }


        public override int ReadTimeout
        {
            get;
            set;
        }

        public override int WriteTimeout
        {
            get;
            set;
        }


        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Closing the event on dispose releases its wait handle.
                this._dataIsReadyEvent.Close();
            }

            base.Dispose(disposing);
        }
    }
}

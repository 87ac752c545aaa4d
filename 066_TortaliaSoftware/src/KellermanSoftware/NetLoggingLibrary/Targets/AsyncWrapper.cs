using System;
using System.Collections.Generic;
using System.Threading;
using KellermanSoftware.NetLoggingLibrary;

namespace KellermanSoftware.NetLoggingLibrary.Targets
{
    /// <summary>
    /// This class will place the wrapped target into a storage queue and write to it
    /// asynchronously.  Constructor operates like a factory constructor and returns
    /// an instance of AsyncWrapper class.
    /// </summary>
    public class AsyncWrapper : BaseTarget, ICloseConnection
    {
        /// <summary>
        /// This nested type is never referenced in this class.
        /// </summary>
        private class QueueLengthWrapper
        {
            public int QueueLength { get; set; }
        }

        Thread _logThread;
        Thread _parentThread;

        private readonly object _locker = new object();
        private readonly BaseTarget _wrappedTarget;
        private readonly Queue<LogEntry> _events = new Queue<LogEntry>();
        private int _queueLength = 0;

        /// <summary>
        /// The counter is kept under its own lock apart from the queue, so reading the length never
        /// waits on queue access.
        /// </summary>
        internal override int QueueLength { get { lock (_locker) { return _queueLength; } } }

        /// <summary>
        /// Constructs an Async target
        /// </summary>
        /// <param name="wrappedTarget">The target to wrap with Async capability</param>
        public AsyncWrapper(BaseTarget wrappedTarget)
        {
            if (wrappedTarget == null)
            {
                throw new ArgumentNullException(nameof(wrappedTarget));
            }

            _wrappedTarget = wrappedTarget;
            Setup();
        }

        private void Setup()
        {
            Name = "AsyncWrapped" + _wrappedTarget.Name;
        }

        /// <summary>
        /// Returns true once the entry is queued, not once it is written; the real write happens
        /// later on the background thread.
        /// </summary>
        public override bool LogMessage(LogEntry entry)
        {
            // Race condition handler
            if (IsThreadStopped(Thread.CurrentThread))
                return false;

            lock (_locker)
            {
                // The count goes up before the enqueue, so for a moment it can run one ahead of
                // the queue.
                _queueLength++;
                // The caller that queues an entry becomes the parent whose lifetime decides
                // whether queued entries are still written.
                _parentThread = Thread.CurrentThread;
            }

            lock (_events)
            {
                _events.Enqueue(entry);
            }

            StartProcessThread();
            return true;

        }

        public void CloseConnection()
        {
            if (_wrappedTarget is ICloseConnection asynchronousTarget)
            {
                // Called when an Address in Use exception happens to quickly free up the queue
                asynchronousTarget.CloseConnection();
            }
        }

        public void ClearQueue()
        {
            lock (_locker)
            {
                _queueLength = 0;
            }

            lock (_events)
            {
                _events.Clear();
            }
        }

        /// <summary>
        /// This method will clear all the entries the target currently holds.  
        /// NOTE this will not physically clear the log store, user must call the other
        /// overloads to do so.  This only clears the target itself.  It will not clear a log
        /// store.
        /// </summary>
        public override void ClearLog()
        {
            base.ClearLog();
            ClearQueue();
            _wrappedTarget.ClearLog();
        }

        private LogEntry GetQueuedEvent()
        {
            lock (_events)
            {
                if (_events.Count > 0)
                {
                    // Peeks instead of dequeuing so the entry stays queued until it has been
                    // written.
                    return _events.Peek();
                }
            }

            return null;
        }

        private void DumpEntries()
        {
            LogEntry queuedEntry;

            while (true)
            {
                do
                {
                    queuedEntry = GetQueuedEvent();

                    if (queuedEntry != null)
                    {
                        try
                        {
                            _wrappedTarget.LogMessage(queuedEntry);
                        }
                        catch (Exception ex)
                        {
                            // Keeps the failure on the owning log, then reports it through the
                            // fallback targets; the entry is still removed so one bad entry cannot
                            // block the queue.
                            _wrappedTarget.ParentLog.LoggingException = ex;
                            LogInternalFailureLogic.LogException(ex);
                        }

                        lock (_events)
                        {
                            if (_events.Count > 0)
                            {
                                _events.Dequeue();
                            }
                        }

                        lock (_locker)
                        {
                            _queueLength--;
                        }

                        // If the thread that queued the latest entry has ended, the remaining entries are
                        // dropped and the worker exits.
                        if (IsThreadStopped(_parentThread))
                        {
                            //Parent thread must be dead
                            ClearQueue();
                            break;
                        }

                    }

                }
                while (queuedEntry != null);

                // Runs once the queue is empty or dropped, so the wrapped target's connection is not
                // held while the worker is idle.
                CloseConnection();

                // The worker gives up its slot only while the queue is empty under the same lock
                // that StartProcessThread uses, so an entry queued meanwhile is still processed.
                lock (_locker)
                {
                    lock (_events)
                    {
                        if (_events.Count == 0)
                        {
                            _logThread = null;
                            return;
                        }
                    }
                }
            }
        }

        private bool IsThreadStopped(Thread myThread)
        {
            // A missing thread counts as stopped, so logging is refused before any parent thread
            // is recorded.
            if (myThread == null) return true;

            if (!myThread.IsAlive ||
                myThread.ThreadState == ThreadState.AbortRequested ||
                myThread.ThreadState == ThreadState.Suspended ||
                myThread.ThreadState == ThreadState.SuspendRequested ||
                myThread.ThreadState == ThreadState.Stopped ||
                myThread.ThreadState == ThreadState.StopRequested ||
                myThread.ThreadState == ThreadState.Aborted)
            {
                return true;
            }

            return false;
        }

        private void StartProcessThread()
        {
            lock (_locker)
            {
                // A new worker starts only when none exists or the last one has ended; otherwise
                // the running worker picks up the new entry.
                if (_logThread == null || _logThread.ThreadState == ThreadState.Stopped ||
                     _logThread.ThreadState == ThreadState.Aborted ||
                    _logThread.ThreadState == ThreadState.Suspended)
                {
                    _logThread = new Thread(DumpEntries)
                    {
                        Name = Name,
                        Priority = ThreadPriority.BelowNormal
                    };
                    _logThread.Start();
                }
            }
        }


    }
}

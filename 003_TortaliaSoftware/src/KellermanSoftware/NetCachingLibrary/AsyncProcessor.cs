/*
 * Runs cache saves and deletes one at a time on a single background worker. AsyncProcessItem marks
 * the provider busy, appends the item to a shared list under _processLocker, and starts a
 * below-normal-priority worker if none is alive. The worker, DumpEntries, takes the oldest item
 * and calls the provider's Save or Delete. It removes the item only after that call returns, so
 * QueuedItems still counts the item in flight. When the list drains, the worker clears IsBusy, and
 * it ends once the provider is disposed or the thread that last started it has ended with nothing
 * queued.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Threading;
using KellermanSoftware.NetCachingLibrary.CacheProviders;

namespace KellermanSoftware.NetCachingLibrary
{
    /// <summary>
    /// Saves and removes items from the cache provider on a background thread
    /// </summary>
    internal class AsyncProcessor
    {
        /// <summary>
        /// _varLocker guards only the pause flag and _processLocker only the queue, so checking the
        /// pause flag never waits on queue access.
        /// </summary>
        private readonly ReaderWriterLock _varLocker = new ReaderWriterLock();
        private readonly ReaderWriterLock _processLocker = new ReaderWriterLock();

        /// <summary>
        /// Kept in arrival order; the head stays in the list until its provider call returns.
        /// </summary>
        private List<QueueItem> _cacheQueue = new List<QueueItem>();
        private IAsyncProvider _cacheProvider;
        private Thread _cacheThread;
        /// <summary>
        /// The thread that most recently started the worker; while it is alive the worker keeps
        /// polling even with an empty queue.
        /// </summary>
        private Thread _parentThread;
        /// <summary>
        /// While true, processing is throttled to one item per MIN_PROCESS_SECONDS seconds,
        /// measured from the start of the previous item.
        /// </summary>
        private bool _pauseAsyncProcessor;
        private const int MIN_PROCESS_SECONDS = 5;
        private Exception _lastException;

        /// <summary>
        /// The async processor will save items to the specifed provider
        /// </summary>
        /// <param name="cacheProvider"></param>
        public AsyncProcessor(IAsyncProvider cacheProvider)
        {
            _cacheProvider = cacheProvider;
        }

        public bool PauseAsyncProcessor
        {
            get
            {
                using (new CustomReaderLock(_varLocker))
                {
                    return _pauseAsyncProcessor;
                }
            }
            set
            {
                using (new CustomWriterLock(_varLocker))
                {
                    _pauseAsyncProcessor = value;
                }
            }
        }

        /// <summary>
        /// Check to see if the async processor has items enqueued
        /// </summary>
        public long QueuedItems
        {
            get
            {
                using (new CustomReaderLock(_processLocker))
                {
                    return _cacheQueue.Count;
                }
            }
        }

        /// <summary>
        /// All Save / Delete calls to a cache provider should go through here
        /// </summary>
        /// <param name="queueItem"></param>
        public void AsyncProcessItem(QueueItem queueItem)
        {
            // Set before the item is queued, so the flag is already true by the time the worker
            // can see the item.
            _cacheProvider.IsBusy = true;

            AddItemToQueue(queueItem);
            StartProcessThread();
        }

        /// <summary>
        /// Adds an item to the queue to process
        /// </summary>
        private void AddItemToQueue(QueueItem item)
        {
            using (new CustomWriterLock(_processLocker))
            {
                _cacheQueue.Add(item);
            }
        }

        /// <summary>
        /// Check to see if our worker thread is stopped
        /// </summary>
        private bool IsThreadStopped(Thread myThread)
        {
            if (_cacheProvider.IsDisposed)
            {
                return true;
            }

            if (myThread == null)
            {
                return true;
            }

            if (!myThread.IsAlive
                || myThread.ThreadState == ThreadState.Aborted
                || myThread.ThreadState == ThreadState.AbortRequested
                || myThread.ThreadState == ThreadState.Stopped
                || myThread.ThreadState == ThreadState.StopRequested)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Start a new thread if one is not running
        /// </summary>
        private void StartProcessThread()
        {
            // A worker that is still alive picks up new items on its next pass, so a second worker
            // is only created after the first has ended.
            if (_cacheThread == null
                || (!_cacheThread.IsAlive ||
                    _cacheThread.ThreadState == ThreadState.Stopped ||
                    _cacheThread.ThreadState == ThreadState.Aborted ||
                    _cacheThread.ThreadState == ThreadState.Suspended))
            {
                _parentThread = Thread.CurrentThread;

                _cacheThread = new Thread(DumpEntries);
                _cacheThread.Name = _cacheProvider.ThreadName;
                _cacheThread.Priority = ThreadPriority.BelowNormal;
                _cacheThread.Start();
            }
        }

        /// <summary>
        /// Perform the delete in the background thread
        /// </summary>
        private void PerformDelete(QueueItem queueItem)
        {
            try
            {
                // Once the provider is disposed the delete is skipped, but the processing loop
                // still removes the item from the queue.
                if (_cacheProvider.IsDisposed)
                {
                    return;
                }

                _cacheProvider.Delete(queueItem.CacheKey, queueItem.Region);
            }
            catch (Exception ex)
            {
                // Provider failures are logged and swallowed so the item is still dequeued and
                // later items proceed; a failed item is not retried.
                Logger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Actually saves the item to the cache provider
        /// </summary>
        private void PerformSave(QueueItem item)
        {
            try
            {
                if (_cacheProvider.IsDisposed)
                {
                    return;
                }

                _cacheProvider.Save(item.CacheKey, item.Value, item.Policy, item.Region);
            }
            catch (Exception ex)
            {
                Logger.Log(ex.ToString());
            }
        }

        /// <summary>
        /// Loop / sleep / look for new items to save to the cache provider
        /// </summary>
        private void DumpEntries()
        {
            DateTime lastProcess = DateTime.Now;

            while (true)
            {
                try
                {
                    // Exit when the provider is disposed, or when the starting thread has ended
                    // and nothing is left; items queued after that point depend on
                    // StartProcessThread creating a new worker.
                    if (_cacheProvider.IsDisposed || (IsThreadStopped(_parentThread) && QueuedItems == 0))
                    {
                        break;
                    }

                    // Paused and still inside the throttle window, so nap briefly and test again
                    // rather than process.
                    if (PauseAsyncProcessor && lastProcess.AddSeconds(MIN_PROCESS_SECONDS) > DateTime.Now)
                    {
                        //Sleep can throw a thread abort exception if the thread is aborted then sleep is called
                        try
                        {
                            Thread.Sleep(MIN_PROCESS_SECONDS);
                        }
                        catch { }

                        continue;
                    }

                    // Unpaused, this drains the whole queue; paused, it stops after one item.
                    // Example: paused, previous item at 10:00:00 and now 10:00:06, so one item
                    // runs, lastProcess becomes 10:00:06, and the test fails until 10:00:11.
                    while (!_cacheProvider.IsDisposed && (!PauseAsyncProcessor || lastProcess.AddSeconds(MIN_PROCESS_SECONDS) <= DateTime.Now) && QueuedItems > 0)
                    {
                        lastProcess = DateTime.Now;

                        QueueItem firstItem;
                        using (new CustomWriterLock(_processLocker))
                        {
                            // The count is checked again under the writer lock because QueuedItems
                            // released its read lock before this point.
                            if (_cacheQueue.Count == 0) break;

                            firstItem = _cacheQueue[0];
                        }

                        switch (firstItem.Action)
                        {
                            case ActionType.Save:
                                PerformSave(firstItem);
                                break;
                            case ActionType.Delete:
                                PerformDelete(firstItem);
                                break;
                        }

                        using (new CustomWriterLock(_processLocker))
                        {
                            // Removed under the lock again after the provider call, so items added
                            // meanwhile stay queued behind it.
                            _cacheQueue.Remove(firstItem);
                        }
                    }

                    // IsBusy goes false only when nothing, including an in-flight item, remains.
                    if (QueuedItems == 0)
                    {
                        _cacheProvider.IsBusy = false;
                    }


                    //Sleep can throw a thread abort exception if the thread is aborted then sleep is called
                    try
                    {
                        Thread.Sleep(MIN_PROCESS_SECONDS);
                    }
                    catch { }
                }
                catch (Exception ex)
                {
                    // Any other error is logged and the loop continues, so the worker survives a
                    // failing pass.
                    Logger.Log(ex.ToString());
                    _lastException = ex;
                }
            }
        }
    }
}

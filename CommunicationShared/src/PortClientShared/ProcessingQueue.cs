/*
 * A producer–consumer queue with one dedicated worker thread. QueueData adds items under a lock
 * and signals ProcessingWaitHandle. The loop started by DoWork takes items one at a time and
 * raises OnProcessData; when the queue is empty it raises OnDataQueueFree and sleeps. Stop sets a
 * flag, wakes the worker and blocks until the loop exits. The loop exits only once the queue is
 * empty, so items already queued are processed first. A handler exception goes to OnException and
 * does not end the loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace PortClientShared
{
    public class ProcessingQueue<TEntity> : IDisposable where TEntity : class
    {
        #region Public Members
        public bool IsStarted { get; private set; }
        public bool IsFinished { get; private set; }
        public event Action OnStarted;
        public event Action<TEntity> OnProcessData;
        public event Action<Exception> OnException;
        public event Action<object, RunWorkerCompletedEventArgs> OnFinished;
        public event Action OnDataQueueFree;
        /// <summary>
        /// Takes the lock itself. Monitor locks are re-entrant, so ClearQueue can call this while
        /// already holding the lock.
        /// </summary>
        public bool IsDataQueueFree
        {
            get
            {
                lock (DataProcessingLocker)
                {
                    return (DataQueue.Count == 0);
                }
            }
        }
        public event Action<int> OnDataQueued;
        /// <summary>
        /// When set, the loop also waits for this delegate to return true before it stops.
        /// </summary>
        [Obsolete]
        public Func<bool> IsStopping;
        #endregion

        #region Private Members
        /// <summary>
        /// Maximum number of queued items; the constructor maps any non-positive value to
        /// Int32.MaxValue.
        /// </summary>
        private int _DataQueueCapacity = 1;
        private ThreadPriority _QueueLoopPriority;
        private string _QueueName;
        /// <summary>
        /// Starts signaled, is reset when the loop begins and is set when the loop ends. Stop waits
        /// on it.
        /// </summary>
        private AutoResetEvent _BWCompletedWaitHandler = new AutoResetEvent(true);
        /// <summary>
        /// Auto-reset: several Set calls made while the worker is busy collapse into one wake-up.
        /// This is harmless, because the loop drains every item before it sleeps again.
        /// </summary>
        protected EventWaitHandle ProcessingWaitHandle = new AutoResetEvent(false);
        private Object DataProcessingLocker = new Object();
        private EventWaitHandle _QueueWaitHandler = new AutoResetEvent(true);
        private Queue<TEntity> DataQueue = new Queue<TEntity>();
        private Thread WorkingThread;
        private bool _IsThreadShouldBeStopped;
        #endregion

        #region Queue Constructors
        public ProcessingQueue(int queueCapacity) :
            this(queueCapacity, ThreadPriority.Normal, "Queue for type " + typeof(TEntity).ToString())
        { }

        public ProcessingQueue(int queueCapacity, ThreadPriority queueLoopPriority, string queueName)
        {
            _QueueName = queueName;
            _QueueLoopPriority = queueLoopPriority;
            // For example, −1 or 0 gives Int32.MaxValue, which makes the queue effectively
            // unbounded.
            _DataQueueCapacity = (queueCapacity > 0) ? queueCapacity : Int32.MaxValue;
            ProcessingWaitHandle = new AutoResetEvent(false);
        }

        public override string ToString()
        {
            return _QueueName;
        }
        #endregion


        #region Managing methods

        /// <summary>Start processing loop thread</summary>
        public void DoWork()
        {
            // The thread is started only once. It is a foreground thread, so it keeps the process
            // alive until Stop runs. Repeated calls only raise OnStarted again.
            if (WorkingThread == null)
            {
                _IsThreadShouldBeStopped = false;
                WorkingThread = new System.Threading.Thread(DataProcessingLoop);
                WorkingThread.Start();
            }
            RiseOnStarted();
        }

        /// <summary>Stop processing queue (discarding queued ones)</summary>
        public void Stop()
        {
            if (WorkingThread != null)
            {
                // The flag is set before the wake-up so that the woken worker sees it on its next
                // check.
                _IsThreadShouldBeStopped = true;
                ProcessingWaitHandle.Set();
                // Blocks until the loop has exited. Calling Stop from an OnProcessData handler
                // would wait on the worker thread's own loop and never return.
                _BWCompletedWaitHandler.WaitOne();
                WorkingThread = null;
            }
        }

        /// <summary>
        /// Signals Stop first, then marks the queue as finished and raises OnFinished on the worker
        /// thread.
        /// </summary>
        void ProcessingWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            _BWCompletedWaitHandler.Set();
            System.Diagnostics.Trace.WriteLine(
                _QueueName + ": max processing queue load was " + MaxLoad + " entities");
            IsStarted = false;
            IsFinished = true;
            if (OnFinished != null) OnFinished(sender, e);
        }

        protected virtual void RiseOnStarted()
        {
            IsFinished = false;
            IsStarted = true;
            if (OnStarted != null) OnStarted();
        }
        protected virtual void RiseOnException(Exception exception)
        {
            if (OnException != null) OnException(exception);
        }
        private void RiseOnProcessData(TEntity data)
        {
            if (OnProcessData != null) OnProcessData(data);
        }
        private void RiseOnDataQueueFree()
        {
            if (OnDataQueueFree != null) OnDataQueueFree();
        }


        private TEntity UnqueueData()
        {
            TEntity data = null;
            lock (DataProcessingLocker)
            {
                // Returns null when the queue is empty; the loop skips processing in that case.
                data = (DataQueue.Count > 0) ? DataQueue.Dequeue() as TEntity : null;

                if (DataQueue.Count < _DataQueueCapacity)
                    _QueueWaitHandler.Set();
            }
            return data;
        }
        #endregion


        /// <summary>
        /// Максимальное число элементов в очереди
        /// </summary>
        public int MaxLoad { get; private set; }

        /// <summary>
        /// Put data to process into the queue
        /// </summary>
        /// <param name="data">Data element to put</param>
        public void QueueData(TEntity data)
        {
            bool canEnqueue = false;
            lock (DataProcessingLocker)
            {
                // A full queue drops the item with only a trace warning: no exception is thrown
                // and the caller is not told.
                canEnqueue = (DataQueue.Count < _DataQueueCapacity);
            }
            if (!canEnqueue)
            {
                System.Diagnostics.Trace.TraceWarning(_QueueName + ": enqueue is not allowed");
                return;
            }

            int load = 0;
            lock (DataProcessingLocker)
            {
                DataQueue.Enqueue(data);
                load = DataQueue.Count;
                // High-water mark of the queue length, written to the trace when the loop ends.
                MaxLoad = Math.Max(load, MaxLoad);
            }
            // Wakes the worker after the lock is released. OnDataQueued then runs on the caller's
            // thread with the queue length just after the add.
            ProcessingWaitHandle.Set();
            if (OnDataQueued != null) OnDataQueued(load);
        }

        /// <summary>Clear all data in queue</summary>
        public void ClearQueue()
        {
            try
            {
                lock (DataProcessingLocker)
                {
                    if (DataQueue != null)
                    {
                        DataQueue.Clear();
                        // Always true right after Clear. OnDataQueueFree therefore runs on the
                        // caller's thread while the lock is held.
                        if (IsDataQueueFree)
                            RiseOnDataQueueFree();
                    }
                }
            }
            catch (Exception e)
            {
                RiseOnException(e);
            }
        }

        /// <summary>Thread method for queue processing</summary>
        private void DataProcessingLoop()
        {
            // Saved so the finally block can restore the thread's priority.
            ThreadPriority threadInitialPriority = Thread.CurrentThread.Priority;
            try
            {
                _BWCompletedWaitHandler.Reset();
                Thread.CurrentThread.Priority = _QueueLoopPriority;
                TEntity data = null;
                while (!DataProcessingIsStopping())
                {
                    try
                    {
                        data = UnqueueData();
                        if (data != null)
                            RiseOnProcessData(data);

                        // The worker sleeps only when the queue is empty. If an item is queued
                        // between this check and WaitOne, its Set leaves the event signaled, so
                        // WaitOne returns at once.
                        if (IsDataQueueFree && !DataProcessingIsStopping())
                        {
                            RiseOnDataQueueFree();
                            ProcessingWaitHandle.WaitOne();
                        }
                    }
                    catch (Exception e)
                    {
                        RiseOnException(e);
                    }
                }
                System.Diagnostics.Trace.WriteLine(_QueueName + ": loop ended");
            }
            catch (Exception e)
            {
                RiseOnException(e);
            }
            finally
            {
                ProcessingWorker_RunWorkerCompleted(this, new RunWorkerCompletedEventArgs(null, null, false));
                Thread.CurrentThread.Priority = threadInitialPriority;
            }
        }

        private bool DataProcessingIsStopping()
        {
            // Stopping requires three things together: a stop request, an empty queue, and
            // IsStopping either unset or returning true.
            return (_IsThreadShouldBeStopped && IsDataQueueFree &&
                    ((IsStopping == null) || IsStopping()));
        }

        /// <summary>Implementation of IDisposable interface</summary>
        public void Dispose()
        {
            // Dispose only calls Stop, so it also blocks until the queue is empty and the worker
            // has ended.
            this.Stop();
        }
    }
}

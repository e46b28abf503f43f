/*
 * Hands queued items one at a time to an abstract handler on a dedicated thread that sleeps on an
 * AutoResetEvent instead of polling. ChangeState adds to the main queue. ChangeWaitState adds to a
 * second, waiting queue and asks for the main queue to be cleared. The worker keeps the head of
 * the main queue until the handler marks it complete, and once the main queue is empty it moves
 * all waiting items over. Every addition wakes the worker, and Dispose asks it to stop.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace Com.Toolkit.ThreadEx
{
    public abstract class SyncSimpleProcess<T> : IDisposable
    {
        volatile bool isWorking = true;
        public event ExceptionLogDelegate OnExceptionLog;
        public event WritePlcDataDelegate OnWritePlcData;
        public event WriteTPlcDataDelegate OnWriteTPlcData;
        /// <summary>
        /// Guards the two queues and the clear request, used from both callers and the worker
        /// thread.
        /// </summary>
        private object lockObj = new object();

        private int _time = 50;
        public int Times { set { _time = value; } }

        private Thread thread;
        /// <summary>
        /// Plain Queue, used under lockObj; ChangeState runs on the caller's thread while doWork
        /// reads it.
        /// </summary>
        private Queue<T> _queue;
        /// <summary>
        /// Items held back by ChangeWaitState until the main queue is empty.
        /// </summary>
        private Queue<T> _wait_queue;
        /// <summary>
        /// Set after each addition; it stays set while the worker is busy, so the next WaitOne
        /// returns at once and no wake-up is lost.
        /// </summary>
        private AutoResetEvent autoEvent;
        private string _name;

        public int Count
        {
            get
            {
                if (_queue == null) return -1;
                return _queue.Count;
            }
        }

        public string Name { get { return _name; } }

        public Queue<T> SyncQueue { get { return _queue; } }

        public SyncSimpleProcess()
        {
            autoEvent = new AutoResetEvent(false);
            _queue = new Queue<T>();
            _wait_queue = new Queue<T>();
            thread = new Thread(doWork);
            thread.IsBackground = true;
            thread.Priority = ThreadPriority.Normal;
        }

        public void Register(string name)
        {
            isWorking = true;
            thread.Name = string.Format("线程:{0}", name);
            _name = name;
            thread.Start();
        }

        public void ChangeState(T state)
        {
            if (state == null)
            {
                throw new ArgumentException("state");
            }
            // After Dispose, new items are dropped without an error.
            if (!isWorking) return;
            lock (lockObj)
            {
                _queue.Enqueue(state);
            }
            autoEvent.Set();
        }

        /// <summary>
        /// Set by ChangeWaitState; reset when the main queue is cleared or refilled from the
        /// waiting queue.
        /// </summary>
        private bool isClearQueue = false;

        public void ChangeWaitState(T state)
        {
            // There is no isWorking check here, and a null state still sets the clear request
            // without adding anything.
            lock (lockObj)
            {
                if (state != null)
                {
                    _wait_queue.Enqueue(state);
                }
                isClearQueue = true;
            }
            autoEvent.Set();
        }


        public void Dispose()
        {
            isWorking = false;
            // Wakes a worker blocked in WaitOne so it sees the stop.
            autoEvent.Set();
            // Waits one interval plus 10 ms; the thread is not joined and neither queue is
            // emptied.
            Thread.Sleep(_time + 10);
        }

        void doWork()
        {
            while (true)
            {
                try
                {
                    if (isWorking == false)
                    {
                        thread.Interrupt();
                        break;
                    }
                    T item = default(T);
                    bool hasItem;
                    // The queues are only touched under lockObj, and OnStateChanged runs outside
                    // it so a caller's ChangeState never waits for a running handler.
                    lock (lockObj)
                    {
                        hasItem = _queue.Count > 0;
                        if (hasItem)
                        {
                            item = _queue.Peek();
                            if (item == null)
                            {
                                _queue.Dequeue();
                                // Leaving through continue releases the lock and starts the next
                                // pass with the new head.
                                continue;
                            }
                        }
                        else if (_wait_queue.Count > 0)
                        {
                            // Moves every waiting item over in order and drops the clear request,
                            // since the queue it targeted is already empty.
                            while (_wait_queue.Count > 0)
                            {
                                _queue.Enqueue(_wait_queue.Dequeue());
                            }
                            isClearQueue = false;
                            continue;
                        }
                    }
                    if (hasItem)
                    {
                        TransferValueEvent<T> eventArgs = new TransferValueEvent<T>(item);
                        try
                        {
                            this.OnStateChanged(eventArgs);
                        }
                        catch (Exception ex)
                        {
                            // A throwing handler leaves the item unfinished, so a clear request
                            // still takes effect.
                            this.AddLog("error", ex.Message);
                        }
                        // An incomplete item with no clear request stays at the head and is handed
                        // over again on the very next pass, without waiting.
                        lock (lockObj)
                        {
                            // Example: main is [a, b], wait is [w], and a clear request is set. If
                            // a comes back incomplete, main is cleared and b is dropped; on the
                            // next pass main is empty, so w is moved over and handled. Had a been
                            // complete, only a would go and b would be handled next.
                            if (eventArgs.IsComplete)
                            {
                                _queue.Dequeue();
                            }
                            else if (isClearQueue)
                            {
                                _queue.Clear();
                                isClearQueue = false;
                            }
                        }
                    }
                    else
                    {
                        // Both queues are empty: blocks until ChangeState, ChangeWaitState or
                        // Dispose sets the event.
                        autoEvent.WaitOne();
                    }
                }
                catch (Exception ex)
                {
                    this.AddLog("error", ex.Message);
                }
            }
        }

        protected void AddLog(string logType, string logInfo)
        {
            if (OnExceptionLog != null)
            {
                OnExceptionLog(new LogRecordInfo() { ClassName = this.GetType().Name, MethodName = "AddLog", Position = Name, Type = logType, Content = logInfo });
            }
        }


        /// <summary>
        /// Makes a single attempt, unlike SyncProcess: returns the subscriber's result, or false
        /// with no subscriber.
        /// </summary>
        protected bool WritePlcData(int plcIndex, string itemName, int[] data)
        {
            bool written = false;
            if (OnWritePlcData != null)
            {
                written = OnWritePlcData(plcIndex, itemName, data);
            }
            return written;
        }

        /// <summary>
        /// Same as WritePlcData, but through OnWriteTPlcData with an object payload.
        /// </summary>
        protected bool WriteTPlcData(int plcIndex, string itemName, object data)
        {
            bool written = false;
            if (OnWriteTPlcData != null)
            {
                written = OnWriteTPlcData(plcIndex, itemName, data);
            }
            return written;
        }

        protected abstract void OnStateChanged(TransferValueEvent<T> eventArgs);
    }
}

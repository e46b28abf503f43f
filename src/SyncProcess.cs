/*
 * Uses the same queue-and-poll scheme as SyncPollProcess, with a 50 ms default interval and a
 * retrying write helper. A background thread started by Register checks the queue every Times
 * milliseconds. It starts one task at a time, guarded by isProcessing, to hand the head item to
 * OnStateChanged. An item stays at the head until the handler marks it complete, so later items
 * wait behind it. If the handler throws, the exception is logged and the item stays as well.
 * Dispose stops intake, empties the queue and waits for the running task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Toolkit.ThreadEx
{
    public abstract class SyncProcess<T> : IDisposable
    {
        volatile bool isWorking = true;
        /// <summary>
        /// 0 when idle, 1 while a ProcessItemLoop task runs; set by TryStartProcessing and reset in
        /// ProcessItemLoop or in doWork.
        /// </summary>
        int isProcessing;
        private const int Processing = 1;
        private const int UnProcessing = 0;
        public event ExceptionLogDelegate OnExceptionLog;
        /// <summary>
        /// Target of WritePlcData; with no subscriber, every write reports failure.
        /// </summary>
        public event WritePlcDataDelegate OnWritePlcData;

        private int _time = 50;
        public int Times { set { _time = value; } }

        private Thread thread;
        private ConcurrentQueue<T> _queue;
        private Task currentTask;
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

        public ConcurrentQueue<T> SyncQueue { get { return _queue; } }

        public SyncProcess()
        {
            _queue = new ConcurrentQueue<T>();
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
            // Once Dispose has run, new items are dropped silently.
            if (!isWorking) return;
            _queue.Enqueue(state);
        }

        public void Dispose()
        {
            isWorking = false;
            // Pauses 100 ms so doWork can see the stop flag before the queue is drained; the task
            // already running is then awaited.
            Thread.Sleep(100);
            while (!_queue.IsEmpty)
            {
                try
                {
                    T item;
                    _queue.TryDequeue(out item);
                }
                catch (Exception ex)
                {
                    this.AddLog("error", ex.Message);
                }
            }
            if (currentTask != null)
            {
                currentTask.Wait();
            }
            currentTask = null;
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
                    if (_queue.IsEmpty)
                    {
                        // When idle, sleeps a random 0 to Times-1 ms, which is 0 to 49 with the
                        // default of 50.
                        Thread.Sleep(new Random(DateTime.Now.Millisecond).Next(_time));
                    }
                    else
                    {
                        if (isWorking && this.TryStartProcessing())
                        {
                            // Checked again because the queue may have emptied; the flag is
                            // released if no task is started.
                            if (!_queue.IsEmpty)
                            {
                                currentTask = Task.Factory.StartNew(ProcessItemLoop);
                            }
                            else
                            {
                                Interlocked.Exchange(ref isProcessing, UnProcessing);
                            }

                        }
                        Thread.Sleep(_time);
                    }

                }
                catch (Exception ex)
                {
                    this.AddLog("error", ex.Message);
                }
            }
        }

        bool TryStartProcessing()
        {
            return (Interlocked.CompareExchange(ref isProcessing, Processing, UnProcessing)
                == UnProcessing);
        }

        private void ProcessItemLoop()
        {
            // Returning here skips the finally, hence the explicit flag reset.
            if (isWorking == false && _queue.IsEmpty)
            {
                Interlocked.Exchange(ref isProcessing, UnProcessing);
                return;
            }
            T item = default(T);
            try
            {
                if (_queue.TryPeek(out item))
                {
                    if (item == null)
                    {
                        _queue.TryDequeue(out item);
                    }
                    else
                    {
                        TransferValueEvent<T> eventArgs = new TransferValueEvent<T>(item);
                        this.OnStateChanged(eventArgs);
                        // An incomplete item is not removed, so it is handed over again on the
                        // next poll and holds up those behind it.
                        if (eventArgs.IsComplete)
                        {
                            _queue.TryDequeue(out item);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                this.AddLog("error", ex.Message);
            }
            finally
            {
                Interlocked.Exchange(ref isProcessing, UnProcessing);
            }

        }

        protected void AddLog(string logType, string logInfo)
        {
            if (OnExceptionLog != null)
            {
                OnExceptionLog(new LogRecordInfo() { ClassName = this.GetType().Name, MethodName = "AddLog", Position = Name, Type = logType, Content = logInfo });
            }
        }

        protected bool WritePlcData(int plcIndex, string itemName, int[] data)
        {
            // Makes up to three attempts, sleeping Times ms after each failed one. With the
            // default 50, a failure then a success makes two calls and one 50 ms pause. Three
            // failures make three calls and 150 ms of sleep, then return false.
            bool written = false;
            if (OnWritePlcData != null)
            {
                int i = 3;
                while (i > 0 && !written)
                {
                    i--;
                    written = OnWritePlcData(plcIndex, itemName, data);
                    if (!written)
                    {
                        Thread.Sleep(_time);
                    }
                }
            }
            return written;
        }

        protected abstract void OnStateChanged(TransferValueEvent<T> eventArgs);
    }
}

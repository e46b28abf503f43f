/*
 * Queues items from any thread and hands them one at a time to an abstract handler, driven from a
 * dedicated background thread. Register starts that thread. While items wait, doWork checks every
 * Times milliseconds and starts a task running ProcessItemLoop; the isProcessing flag keeps at
 * most one such task active. The handler sees the head item and either marks it complete or it
 * moves to the back to be retried after the others. Dispose stops intake, empties the queue and
 * waits for the last task.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;

namespace Com.Toolkit.ThreadEx
{
    public abstract class SyncPollProcess<T> : IDisposable
    {
        volatile bool isWorking = true;
        /// <summary>
        /// 0 while no ProcessItemLoop task is active, 1 while one is; changed only through
        /// Interlocked so the polling thread and the task agree.
        /// </summary>
        int isProcessing;
        private const int Processing = 1;
        private const int UnProcessing = 0;

        public event ExceptionLogDelegate OnExceptionLog;

        private int _time = 200;
        /// <summary>
        /// Milliseconds the polling thread sleeps after each check of a non-empty queue.
        /// </summary>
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

        public SyncPollProcess()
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

        public void Dispose()
        {
            isWorking = false;
            // The 100 ms pause lets doWork see the stop flag before the queue is emptied.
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

        protected void AddLog(string logType, string logInfo)
        {
            if (OnExceptionLog != null)
            {
                OnExceptionLog(new LogRecordInfo() { ClassName = this.GetType().Name, MethodName = "AddLog", Position = Name, Type = logType, Content = logInfo });
            }
        }

        public void ChangeState(T state)
        {
            if (state == null)
            {
                throw new ArgumentException("state");
            }
            // Once Dispose has cleared the flag, new items are dropped without an error.
            if (!isWorking) return;
            _queue.Enqueue(state);
        }

        bool TryStartProcessing()
        {
            // Only the caller that switches the flag from 0 to 1 gets true, so two tasks never run
            // ProcessItemLoop at once.
            return (Interlocked.CompareExchange(ref isProcessing, Processing, UnProcessing)
                == UnProcessing);
        }


        private void ProcessItemLoop()
        {
            // This return sits outside the try, so the flag is reset here by hand; the finally
            // below does not cover it.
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
                        try
                        {
                            this.OnStateChanged(eventArgs);
                        }
                        catch (Exception ex)
                        {
                            // A throwing handler leaves the item unfinished, so it too moves back.
                            this.AddLog("error", ex.Message);
                        }
                        // Incomplete: a copy goes to the tail and the head is removed, so the item
                        // moves to the back. With [a, b] the queue becomes [b, a]; with only [a]
                        // it becomes [a, a] and then [a] again, retried on the next poll.
                        if (!eventArgs.IsComplete)
                        {
                            _queue.Enqueue(item);
                            _queue.TryDequeue(out item);
                        }
                        else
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
                        // An idle queue is checked again after a random pause of 0 to 1499 ms.
                        Thread.Sleep(new Random(DateTime.Now.Millisecond).Next(1500));
                    }
                    else
                    {
                        if (isWorking && this.TryStartProcessing())
                        {
                            // The queue can empty between the checks, so the flag just taken is
                            // given back instead of starting a task with nothing to do.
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

        protected abstract void OnStateChanged(TransferValueEvent<T> eventArgs);
    }
}

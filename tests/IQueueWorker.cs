using System;
using System.Collections.Concurrent;
using Com.Toolkit.ThreadEx;

namespace Com.Toolkit.ThreadEx.Tests
{
    /// <summary>
    /// The public surface SyncProcess and SyncPollProcess share, so one test drives both.
    /// </summary>
    public interface IQueueWorker : IDisposable
    {
        Action<TransferValueEvent<string>> Handler { get; set; }

        int Times { set; }

        int Count { get; }

        ConcurrentQueue<string> SyncQueue { get; }

        event ExceptionLogDelegate OnExceptionLog;

        void Register(string name);

        void ChangeState(string state);
    }
}

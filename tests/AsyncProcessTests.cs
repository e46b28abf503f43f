/*
 * Checks that AsyncProcess hands each item to the handler off the caller's thread. It also checks
 * that a handler's exception goes to OnExceptionLog without stopping later items.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    public class AsyncProcessTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        [Fact]
        public void ChangeStateReturnsAtOnceAndHandlerGetsValueOnAnotherThread()
        {
            var release = new ManualResetEventSlim(false);
            var got = new ConcurrentQueue<string>();
            int handlerThread = 0;
            var worker = new AsyncWorker();
            // The handler blocks on release, so the empty check below proves ChangeState returned
            // before the handler finished.
            worker.Handler = e =>
            {
                handlerThread = Thread.CurrentThread.ManagedThreadId;
                release.Wait(Limit);
                got.Enqueue(e.Obj);
            };

            worker.ChangeState("x");
            Assert.Empty(got);
            release.Set();

            Assert.True(SpinWait.SpinUntil(() => got.Count == 1, Limit));
            Assert.Equal("x", got.ToArray()[0]);
            Assert.NotEqual(Thread.CurrentThread.ManagedThreadId, handlerThread);
        }

        [Fact]
        public void ThrowingHandlerIsLoggedAndLaterItemsAreHandled()
        {
            var got = new ConcurrentQueue<string>();
            var logs = new ConcurrentQueue<LogRecordInfo>();
            var worker = new AsyncWorker { Name = "a" };
            worker.OnExceptionLog += logs.Enqueue;
            worker.Handler = e =>
            {
                if (e.Obj == "bad")
                {
                    throw new InvalidOperationException("boom");
                }
                got.Enqueue(e.Obj);
            };

            worker.ChangeState("bad");
            // Waiting for the log entry before queuing "ok" fixes the order: the failure is logged
            // first, so got can only ever hold "ok".
            Assert.True(SpinWait.SpinUntil(() => logs.Count == 1, Limit));
            worker.ChangeState("ok");

            Assert.True(SpinWait.SpinUntil(() => got.Count == 1, Limit));
            var log = logs.Single();
            // The log entry carries the subclass name, the Name set above, the type "error" and
            // the exception message.
            Assert.Equal(new[] { "AsyncWorker", "a", "error", "boom" }, new[] { log.ClassName, log.Position, log.Type, log.Content });
        }
    }
}

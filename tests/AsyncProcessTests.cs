using System;
using System.Collections.Concurrent;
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
    }
}

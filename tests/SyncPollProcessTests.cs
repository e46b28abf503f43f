using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    public class SyncPollProcessTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        [Fact]
        public void UnfinishedItemMovesBehindTheOthers()
        {
            var seen = new ConcurrentQueue<string>();
            var worker = new PollWorker { Times = 1 };
            worker.Handler = e =>
            {
                seen.Enqueue(e.Obj);
                e.IsComplete = e.Obj != "A" || seen.Count(s => s == "A") > 1;
            };
            worker.ChangeState("A");
            worker.ChangeState("B");
            worker.Register("p");

            Assert.True(SpinWait.SpinUntil(() => worker.Count == 0, Limit));
            Assert.Equal(new[] { "A", "B", "A" }, seen.ToArray());
            worker.Dispose();
        }
    }
}

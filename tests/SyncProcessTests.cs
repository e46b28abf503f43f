/*
 * Checks SyncProcess's PLC write: a failing OnWritePlcData handler is called three times before
 * WritePlcData returns false.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    public class SyncProcessTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        [Fact]
        public void WritePlcDataTriesThreeTimesThenGivesUp()
        {
            var calls = new ConcurrentQueue<string>();
            var results = new ConcurrentQueue<bool>();
            var worker = new SyncWorker { Times = 1 };
            worker.Handler = e =>
            {
                results.Enqueue(worker.Write(7, e.Obj, new[] { 1 }));
                e.IsComplete = true;
            };
            worker.OnWritePlcData += (plcIndex, itemName, data) =>
            {
                calls.Enqueue(itemName);
                return itemName == "ok";
            };
            worker.ChangeState("fail");
            worker.ChangeState("ok");
            worker.Register("w");

            Assert.True(SpinWait.SpinUntil(() => results.Count == 2, Limit));
            Assert.Equal(new[] { false, true }, results.ToArray());
            // Trace: "fail" returns false on each of three tries, giving three calls and a false
            // result; "ok" succeeds at once, giving one call and true.
            Assert.Equal(new[] { "fail", "fail", "fail", "ok" }, calls.ToArray());
            // A worker with no OnWritePlcData handler attached returns false.
            Assert.False(new SyncWorker().Write(7, "none", new[] { 1 }));
            worker.Dispose();
        }
    }
}

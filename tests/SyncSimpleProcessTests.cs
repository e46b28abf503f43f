/*
 * Checks SyncSimpleProcess: items run in queue order on a thread named after the registered name,
 * and items from ChangeWaitState run only after the main queue. It also checks that PLC writes are
 * tried once, that many feeding threads lose no item, and that Dispose ends the worker thread.
 * Each test feeds items through ChangeState, waits with SpinUntil up to Limit, then disposes.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    public class SyncSimpleProcessTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        [Fact]
        public void ItemsAreHandledInOrderOnTheNamedWorkerThread()
        {
            var seen = new ConcurrentQueue<string>();
            var threadNames = new ConcurrentQueue<string>();
            var worker = new SimpleWorker();
            worker.Handler = e =>
            {
                seen.Enqueue(e.Obj);
                threadNames.Enqueue(Thread.CurrentThread.Name);
                e.IsComplete = true;
            };
            worker.Register("s");
            worker.ChangeState("A");
            worker.ChangeState("B");
            worker.ChangeState("C");

            Assert.True(SpinWait.SpinUntil(() => seen.Count == 3, Limit));
            Assert.Equal(new[] { "A", "B", "C" }, seen.ToArray());
            // The thread name is built from the name given to Register, here "s".
            Assert.All(threadNames, name => Assert.Equal("线程:s", name));
            worker.Dispose();
        }

        [Fact]
        public void WaitItemsFollowTheMainQueueAndAClearDropsItAtAnUnfinishedHead()
        {
            // Trace: with A completed, B follows and then W, the held-back item.
            Assert.Equal(new[] { "A", "B", "W" }, HoldBack(headCompletes: true));
            // With A left unfinished, B never reaches the handler but W still does; a throwing
            // handler, on the next line, gives the same result.
            Assert.Equal(new[] { "A", "W" }, HoldBack(headCompletes: false));
            Assert.Equal(new[] { "A", "W" }, HoldBack(headCompletes: false, headThrows: true));
        }

        /// <summary>
        /// While the handler holds head item A, queues B and the held-back W, then lets A finish
        /// or leaves it unfinished, by a throw if asked.
        /// </summary>
        static string[] HoldBack(bool headCompletes, bool headThrows = false)
        {
            var gate = new ManualResetEventSlim(false);
            var seen = new ConcurrentQueue<string>();
            var worker = new SimpleWorker();
            worker.Handler = e =>
            {
                seen.Enqueue(e.Obj);
                if (e.Obj == "A")
                {
                    gate.Wait(Limit);
                    if (headThrows)
                    {
                        throw new InvalidOperationException("A");
                    }
                }
                e.IsComplete = headCompletes || e.Obj != "A";
            };
            worker.Register("h");
            worker.ChangeState("A");
            // Waiting until A has reached the handler ensures W and B are queued while A is still
            // held.
            Assert.True(SpinWait.SpinUntil(() => seen.Count == 1, Limit));
            // W is queued before B, yet every expected order puts it last.
            worker.ChangeWaitState("W");
            worker.ChangeState("B");
            gate.Set();

            // Waits for W to be handled and the main queue to be empty before reading seen.
            Assert.True(SpinWait.SpinUntil(() => seen.Contains("W") && worker.Count == 0, Limit));
            worker.Dispose();
            return seen.ToArray();
        }

        [Fact]
        public void WritesAreTriedOnceAndReachTheHandler()
        {
            var writes = new ConcurrentQueue<string>();
            var results = new ConcurrentQueue<bool>();
            var worker = new SimpleWorker();
            worker.Handler = e =>
            {
                results.Enqueue(worker.Write(2, "D100", new[] { 1, 2 }));
                // Each write delegate is called exactly once per call, even the failing one, as
                // the writes list shows; compare SyncProcess's three tries.
                results.Enqueue(worker.WriteT(3, "D200", e.Obj));
                e.IsComplete = true;
            };
            worker.OnWritePlcData += (plcIndex, itemName, data) =>
            {
                writes.Enqueue(plcIndex + " " + itemName + " " + string.Join(",", data));
                return false;
            };
            worker.OnWriteTPlcData += (plcIndex, itemName, data) =>
            {
                writes.Enqueue(plcIndex + " " + itemName + " " + data);
                return true;
            };
            worker.Register("w");
            worker.ChangeState("x");

            Assert.True(SpinWait.SpinUntil(() => results.Count == 2, Limit));
            Assert.Equal(new[] { false, true }, results.ToArray());
            // The int array arrives joined as "1,2"; the object passed to WriteT arrives as the
            // item itself.
            Assert.Equal(new[] { "2 D100 1,2", "3 D200 x" }, writes.ToArray());
            var unattached = new SimpleWorker();
            // With no write handler attached, both write methods return false.
            Assert.False(unattached.Write(2, "D100", new[] { 1 }));
            Assert.False(unattached.WriteT(3, "D200", "x"));
            worker.Dispose();
        }

        [Fact]
        public void ItemsFedFromSeveralThreadsAreAllHandled()
        {
            // Four threads each feed 20000 items, so 80000 handler calls are expected.
            const int PerThread = 20000;
            int handled = 0;
            var errors = new ConcurrentQueue<Exception>();
            var worker = new SimpleWorker();
            worker.Handler = e =>
            {
                Interlocked.Increment(ref handled);
                e.IsComplete = true;
            };
            worker.Register("m");
            var feeders = Enumerable.Range(0, 4).Select(n => new Thread(() =>
            {
                try
                {
                    for (int i = 0; i < PerThread; i++)
                    {
                        worker.ChangeState(n + ":" + i);
                    }
                }
                catch (Exception ex)
                {
                    errors.Enqueue(ex);
                }
            })).ToList();
            feeders.ForEach(t => t.Start());
            // Joining all feeders before checking errors ensures every ChangeState call has
            // returned.
            feeders.ForEach(t => t.Join());

            Assert.Empty(errors);
            // handled is read across threads; Interlocked above keeps concurrent increments from
            // being lost.
            Assert.True(SpinWait.SpinUntil(() => handled == 4 * PerThread && worker.Count == 0, Limit));
            worker.Dispose();
        }

        [Fact]
        public void DisposeEndsAnIdleWorkerThread()
        {
            Thread workerThread = null;
            var worker = new SimpleWorker();
            worker.Handler = e =>
            {
                workerThread = Thread.CurrentThread;
                e.IsComplete = true;
            };
            worker.Register("d");
            worker.ChangeState("x");
            // Waits until the worker thread is blocked after handling x, so Dispose meets an idle
            // worker rather than a busy one.
            Assert.True(SpinWait.SpinUntil(() => workerThread != null && (workerThread.ThreadState & ThreadState.WaitSleepJoin) != 0, Limit));

            worker.Dispose();
            // The thread must then exit.
            Assert.True(SpinWait.SpinUntil(() => !workerThread.IsAlive, Limit));
        }
    }
}

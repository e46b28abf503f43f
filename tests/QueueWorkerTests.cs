/*
 * Runs the same rules against SyncProcess and SyncPollProcess through IQueueWorker, each theory
 * row pairing a subclass with the order in which its handler must see items. Items are queued
 * before Register, so the worker finds them all waiting when it starts and the order is fixed.
 * Each test waits until Count reaches zero before comparing.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Threading;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    /// <summary>
    /// Rules SyncProcess and SyncPollProcess share, run against both.
    /// </summary>
    public class QueueWorkerTests
    {
        static readonly TimeSpan Limit = TimeSpan.FromSeconds(30);

        /// <summary>
        /// A is left unfinished once: SyncProcess retries it at the head while B waits,
        /// SyncPollProcess moves it behind B.
        /// </summary>
        [Theory]
        [InlineData(typeof(SyncWorker), "A,A,B")]
        [InlineData(typeof(PollWorker), "A,B,A")]
        public void UnfinishedItemIsHandedAgain(Type type, string expected)
        {
            var seen = new ConcurrentQueue<string>();
            var worker = (IQueueWorker)Activator.CreateInstance(type);
            worker.Times = 1;
            worker.Handler = e =>
            {
                seen.Enqueue(e.Obj);
                // The first A finds one A in seen and stays unfinished; the second finds two and
                // completes, so A is handed exactly twice.
                e.IsComplete = e.Obj != "A" || seen.Count(s => s == "A") > 1;
            };
            worker.ChangeState("A");
            worker.ChangeState("B");
            worker.Register("u");

            Assert.True(SpinWait.SpinUntil(() => worker.Count == 0, Limit));
            Assert.Equal(expected, string.Join(",", seen));
            worker.Dispose();
        }

        /// <summary>
        /// A handler that throws leaves its item unfinished, so each worker hands it again by its
        /// own rule.
        /// </summary>
        [Theory]
        [InlineData(typeof(SyncWorker), "bad,bad,b")]
        [InlineData(typeof(PollWorker), "bad,b,bad")]
        public void WorkerGoesOnAfterAThrowingHandlerAndANullHead(Type type, string expected)
        {
            var seen = new ConcurrentQueue<string>();
            var logs = new ConcurrentQueue<LogRecordInfo>();
            var worker = (IQueueWorker)Activator.CreateInstance(type);
            worker.OnExceptionLog += logs.Enqueue;
            worker.Handler = e =>
            {
                seen.Enqueue(e.Obj);
                // Count is 1 only on the very first handing, so only that call throws; the second
                // "bad" completes.
                if (e.Obj == "bad" && seen.Count == 1)
                {
                    throw new InvalidOperationException("boom");
                }
                e.IsComplete = true;
            };
            worker.ChangeState("bad");
            // Null goes straight into SyncQueue, since ChangeState rejects it; the expected
            // strings show the worker passes it without calling the handler.
            worker.SyncQueue.Enqueue(null);
            worker.ChangeState("b");
            worker.Register("w");

            Assert.True(SpinWait.SpinUntil(() => worker.Count == 0, Limit));
            Assert.Equal(expected, string.Join(",", seen));
            var log = logs.Single();
            // Only the throw is logged, once, under the subclass's type name and the registered
            // name.
            Assert.Equal(new[] { type.Name, "w", "error", "boom" }, new[] { log.ClassName, log.Position, log.Type, log.Content });
            worker.Dispose();
        }

        [Theory]
        [InlineData(typeof(SyncWorker))]
        [InlineData(typeof(PollWorker))]
        public void DisposeEmptiesQueueAndIgnoresLaterItems(Type type)
        {
            var worker = (IQueueWorker)Activator.CreateInstance(type);
            worker.Handler = e => { };
            worker.ChangeState("a");
            worker.ChangeState("b");
            worker.Register("d");

            // Dispose must leave Count at zero, and a ChangeState after it must not queue the
            // item.
            worker.Dispose();
            Assert.Equal(0, worker.Count);
            worker.ChangeState("c");
            Assert.Equal(0, worker.Count);
        }

        [Fact]
        public void ChangeStateRejectsNull()
        {
            // Every worker kind must refuse a null item with ArgumentException.
            Assert.Throws<ArgumentException>(() => new SyncWorker().ChangeState(null));
            Assert.Throws<ArgumentException>(() => new PollWorker().ChangeState(null));
            Assert.Throws<ArgumentException>(() => new SimpleWorker().ChangeState(null));
        }
    }
}

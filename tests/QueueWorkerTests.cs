using System;
using Xunit;

namespace Com.Toolkit.ThreadEx.Tests
{
    /// <summary>
    /// Rules SyncProcess and SyncPollProcess share, run against both.
    /// </summary>
    public class QueueWorkerTests
    {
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

            worker.Dispose();
            Assert.Equal(0, worker.Count);
            worker.ChangeState("c");
            Assert.Equal(0, worker.Count);
        }

        [Fact]
        public void ChangeStateRejectsNull()
        {
            Assert.Throws<ArgumentException>(() => new SyncWorker().ChangeState(null));
            Assert.Throws<ArgumentException>(() => new PollWorker().ChangeState(null));
            Assert.Throws<ArgumentException>(() => new SimpleWorker().ChangeState(null));
        }
    }
}

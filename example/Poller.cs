using System;

namespace Com.Toolkit.ThreadEx.Example
{
    /// <summary>
    /// Leaves item 1 unfinished the first time, so it comes back after the others.
    /// </summary>
    public class Poller : SyncPollProcess<int>
    {
        private bool _retried;

        protected override void OnStateChanged(TransferValueEvent<int> eventArgs)
        {
            Console.WriteLine("poll got {0}", eventArgs.Obj);
            eventArgs.IsComplete = eventArgs.Obj != 1 || _retried;
            _retried = _retried || eventArgs.Obj == 1;
        }
    }
}

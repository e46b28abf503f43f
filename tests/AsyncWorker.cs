using System;

namespace Com.Toolkit.ThreadEx.Tests
{
    /// <summary>
    /// Caller's subclass that runs the test's handler.
    /// </summary>
    public class AsyncWorker : AsyncProcess<string>
    {
        public Action<TransferValueEvent<string>> Handler { get; set; }

        protected override void OnStateChanged(TransferValueEvent<string> eventArgs)
        {
            Handler(eventArgs);
        }
    }
}

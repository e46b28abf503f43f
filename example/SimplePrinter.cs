using System;

namespace Com.Toolkit.ThreadEx.Example
{
    /// <summary>
    /// Prints and completes each item on the worker's own thread.
    /// </summary>
    public class SimplePrinter : SyncSimpleProcess<int>
    {
        protected override void OnStateChanged(TransferValueEvent<int> eventArgs)
        {
            Console.WriteLine("simple got {0}", eventArgs.Obj);
            eventArgs.IsComplete = true;
        }
    }
}

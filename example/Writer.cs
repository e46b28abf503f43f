using System;

namespace Com.Toolkit.ThreadEx.Example
{
    /// <summary>
    /// Writes each item to the PLC and completes it.
    /// </summary>
    public class Writer : SyncProcess<int>
    {
        protected override void OnStateChanged(TransferValueEvent<int> eventArgs)
        {
            Console.WriteLine("sync got {0}", eventArgs.Obj);
            eventArgs.IsComplete = WritePlcData(1, "D100", new[] { eventArgs.Obj });
        }
    }
}

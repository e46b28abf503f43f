using System;

namespace Com.Toolkit.ThreadEx.Tests
{
    /// <summary>
    /// Caller's subclass that runs the test's handler and lets it write to the PLC.
    /// </summary>
    public class SimpleWorker : SyncSimpleProcess<string>
    {
        public Action<TransferValueEvent<string>> Handler { get; set; }

        public bool Write(int plcIndex, string itemName, int[] data)
        {
            return WritePlcData(plcIndex, itemName, data);
        }

        public bool WriteT(int plcIndex, string itemName, object data)
        {
            return WriteTPlcData(plcIndex, itemName, data);
        }

        protected override void OnStateChanged(TransferValueEvent<string> eventArgs)
        {
            Handler(eventArgs);
        }
    }
}

using System;

namespace Com.Toolkit.ThreadEx.Example
{
    /// <summary>
    /// Prints each item on a pool thread.
    /// </summary>
    public class Printer : AsyncProcess<string>
    {
        private volatile bool _done;
        public bool Done { get { return _done; } }

        protected override void OnStateChanged(TransferValueEvent<string> eventArgs)
        {
            Console.WriteLine("async got {0}", eventArgs.Obj);
            _done = true;
        }
    }
}

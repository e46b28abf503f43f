/*
 * Runs one of each worker kind on a few items, then polls until every queued worker has drained
 * and the async handler has run, and disposes the queued workers. Printer handles its single item
 * on a pool thread, while Writer, Poller and SimplePrinter take items 1 to 3 from their queues
 * once Register has started them.
 */
using System;
using System.Threading;
using Com.Toolkit.ThreadEx;

namespace Com.Toolkit.ThreadEx.Example
{
    /// <summary>
    /// Feeds each kind of worker a few items and prints what its handler got.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            ExceptionLogDelegate log = info => Console.WriteLine("log {0} {1} {2}: {3}", info.ClassName, info.Position, info.Type, info.Content);
            // Stands in for the PLC: prints each write and reports success.
            WritePlcDataDelegate plc = (plcIndex, itemName, data) =>
            {
                Console.WriteLine("plc {0} {1} = {2}", plcIndex, itemName, string.Join(",", data));
                // Returning true lets Writer mark each item complete, so its queue can drain.
                return true;
            };

            var async = new Printer();
            async.OnExceptionLog += log;
            async.ChangeState("async item");

            var sync = new Writer();
            sync.OnExceptionLog += log;
            sync.OnWritePlcData += plc;
            sync.Register("sync");
            var poll = new Poller();
            poll.OnExceptionLog += log;
            poll.Register("poll");
            var simple = new SimplePrinter();
            simple.OnExceptionLog += log;
            simple.Register("simple");
            for (int i = 1; i <= 3; i++)
            {
                sync.ChangeState(i);
                poll.ChangeState(i);
                simple.ChangeState(i);
            }

            // Poller hands item 1 back once after 2 and 3, so the loop may outlast the first pass.
            // Printer has no Count to watch, so the loop also waits for Done.
            while (sync.Count + poll.Count + simple.Count > 0 || !async.Done)
            {
                Thread.Sleep(50);
            }
            sync.Dispose();
            poll.Dispose();
            simple.Dispose();
        }
    }
}

/*
 * Runs an abstract state handler on a thread-pool thread for each state passed in, with no queue
 * and no waiting. ChangeState starts the handler through the delegate's BeginInvoke and
 * callBackMethod ends the call. Failures at either point go as a LogRecordInfo to any
 * OnExceptionLog subscribers.
 */
using System;
namespace Com.Toolkit.ThreadEx
{
    public abstract class AsyncProcess<T>
    {
        public event ExceptionLogDelegate OnExceptionLog;

        private string _name = string.Empty;
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        public void ChangeState(T state)
        {
            try
            {
                // The handler is also passed as the async state so callBackMethod can call
                // EndInvoke on the same delegate; each call runs on its own, so the order of calls
                // is not kept.
                TransferValueEventHandler<T> handler = this.OnStateChanged;
                handler.BeginInvoke(new TransferValueEvent<T>(state), callBackMethod, handler);
            }
            catch (Exception ex)
            {
                this.AddLog("error", ex.Message);
            }
        }

        /// <summary>
        /// EndInvoke rethrows whatever OnStateChanged threw; it is logged here.
        /// </summary>
        private void callBackMethod(IAsyncResult ar)
        {
            try
            {
                ((TransferValueEventHandler<T>)ar.AsyncState).EndInvoke(ar);
            }
            catch (Exception ex)
            {
                this.AddLog("error", ex.Message);
            }
        }
        protected void AddLog(string logType, string logInfo)
        {
            if (OnExceptionLog != null)
            {
                OnExceptionLog(new LogRecordInfo() { ClassName = this.GetType().Name, MethodName = "AddLog", Position = Name, Type = logType, Content = logInfo });
            }
        }
        protected abstract void OnStateChanged(TransferValueEvent<T> eventArgs);
    }
}

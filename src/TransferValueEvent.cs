/*
 * Carries one item to a handler; the handler sets IsComplete to mark the item finished.
 */
namespace Com.Toolkit.ThreadEx
{
    public class TransferValueEvent<T> : ObjectEvent<T>
    {
        private bool complete;
        public bool IsComplete
        {
            get { return complete; }
            set { complete = value; }
        }

        public TransferValueEvent(T obj): base(obj){}
    }
}

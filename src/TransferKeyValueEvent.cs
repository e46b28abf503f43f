/*
 * Adds a second value of the same type T, Key, alongside the carried value.
 */
namespace Com.Toolkit.ThreadEx
{
    public class TransferKeyValueEvent<T> : TransferValueEvent<T>
    {
        private T key;
        public T Key { get { return key; } }
        public TransferKeyValueEvent(T key, T obj)
            : base(obj)
        {
            this.key = key;
        }
    }
}

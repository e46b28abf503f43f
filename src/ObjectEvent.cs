/*
 * Event argument wrapping one value of type T, fixed at construction.
 */
namespace Com.Toolkit.ThreadEx
{
    public class ObjectEvent<T>
    {
        private T _obj;
        public T Obj { get { return _obj; } }
        public ObjectEvent(T obj) { _obj = obj; }
    }
}

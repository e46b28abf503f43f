/*
 * Callback signature for handlers that take an ObjectEvent argument.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate void ObjectEventHandler<T>(ObjectEvent<T> eventArgs);
}

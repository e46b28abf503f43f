/*
 * Callback signature for handlers that take a TransferKeyValueEvent argument.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate void TransferKeyValueEventHandler<T>(TransferKeyValueEvent<T> eventArgs);
}

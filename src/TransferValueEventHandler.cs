/*
 * Callback signature matching the OnStateChanged handlers that take one TransferValueEvent.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate void TransferValueEventHandler<T>(TransferValueEvent<T> eventArgs);
}

/*
 * Callback signature through which the process classes report logged errors.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate void ExceptionLogDelegate(LogRecordInfo info);
}

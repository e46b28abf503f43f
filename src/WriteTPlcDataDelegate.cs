/*
 * Write callback like WritePlcDataDelegate but taking any object, returning success.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate bool WriteTPlcDataDelegate(int plcIndex, string itemName, object data);
}

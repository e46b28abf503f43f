/*
 * Write callback taking an index, item name and integer array, returning success.
 */
namespace Com.Toolkit.ThreadEx
{
    public delegate bool WritePlcDataDelegate(int plcIndex,string itemName, int[] data);
}

/*
 * Long-press result for Fn: None at 0 or Break at 1.
 */
namespace Ptl.Device.Communication.Command
{
    public enum F3FnLongPressResult
    {
        None = 0,
        Break = 1,
    }
}

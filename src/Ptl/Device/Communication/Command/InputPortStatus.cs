/*
 * Initial levels are 0 for low and 0xff for high; transitions are 1 for low to high and 2 for high
 * to low.
 */
namespace Ptl.Device.Communication.Command
{
    public enum InputPortStatus
    {
        InitiallyLow = 0,
        InitiallyHigh = 0xff,
        LowToHigh = 1,
        HighToLow = 2,
    }
}

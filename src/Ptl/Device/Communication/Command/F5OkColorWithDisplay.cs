/*
 * Colors take the high nibble, e.g. Red 16 is 1 shifted left four bits, and DifferentFromTheLatest
 * is the single bit 128.
 */
namespace Ptl.Device.Communication.Command
{
    public enum F5OkColorWithDisplay
    {
        None = 0,
        Red = 16,
        Green = 32,
        Blue = 48,
        Yellow = 64,
        Magenta = 80,
        Cyan = 96,
        White = 112,
        DifferentFromTheLatest = 128,
    }
}

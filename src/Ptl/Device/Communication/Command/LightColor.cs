/*
 * Colors step by 32, so each is 1 to 7 shifted left five bits, e.g. Green 64 is 2 << 5.
 */
namespace Ptl.Device.Communication.Command
{
    public enum LightColor
    {
        Off = 0,
        Red = 32,
        Green = 64,
        Blue = 96,
        Yellow = 128,
        Magenta = 160,
        Cyan = 192,
        White = 224,
    }
}

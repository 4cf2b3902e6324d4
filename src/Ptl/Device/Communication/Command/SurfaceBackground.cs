/*
 * Image backgrounds use 1 to 7 in the low nibble and solid colors the same index in the high
 * nibble, e.g. RedImage 0x01 against Red 0x10, Gray 0x70.
 */
namespace Ptl.Device.Communication.Command
{
    public enum SurfaceBackground
    {
        Default = 0x00,
        RedImage = 0x01,
        GreenImage = 0x02,
        BlueImage = 0x03,
        YellowImage = 0x04,
        MagentaImage = 0x05,
        CyanImage = 0x06,
        GrayImage = 0x07,
        Red = 0x10,
        Green = 0x20,
        Blue = 0x30,
        Yellow = 0x40,
        Magenta = 0x50,
        Cyan = 0x60,
        Gray = 0x70,
    }
}

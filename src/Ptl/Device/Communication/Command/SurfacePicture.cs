/*
 * Icon codes run without gaps from None at 0x00 to Loop at 0x1D, giving thirty values in all.
 * Every code fits in a single byte, and Good at 0x10 follows Forward at 0x0F directly, so a new
 * icon would continue from 0x1E.
 */
namespace Ptl.Device.Communication.Command
{
    public enum SurfacePicture
    {
        None = 0x00,
        Information = 0x01,
        Free = 0x02,
        Orders = 0x03,
        User = 0x04,
        LogOn = 0x05,
        LogOff = 0x06,
        BarCode = 0x07,
        QRCode = 0x08,
        Card = 0x09,
        Press = 0x0A,
        Cart = 0x0B,
        CartFull = 0x0C,
        CartAdd = 0x0D,
        Back = 0x0E,
        Forward = 0x0F,
        Good = 0x10,
        Timeout = 0x11,
        Assemble = 0x12,
        Package = 0x13,
        Refresh = 0x14,
        Lock = 0x15,
        Unlock = 0x16,
        Voice = 0x17,
        VolumeOn = 0x18,
        VolumeOff = 0x19,
        In = 0x1A,
        Out = 0x1B,
        CheckList = 0x1C,
        Loop = 0x1D,
    }
}

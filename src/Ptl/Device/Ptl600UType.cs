/*
 * 600U model codes with non-sequential values, from P1101 at 0x00 to Surface at 0xc9.
 */
namespace Ptl.Device
{
    public enum Ptl600UType
    {
        P1101 = 0x00,
        P1102 = 0x01,
        D3 = 0x1f,
        D6 = 0x3d,
        Surface = 0xc9,
    }
}

/*
 * NFC types valued 8, 32 and 40; none is 0, the enum default.
 */
namespace Ptl.Device
{
    public enum PtlNFCType
    {
        Normal = 8,
        CPU = 32,
        Imitate = 40,
    }
}

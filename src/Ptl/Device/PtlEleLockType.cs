/*
 * EleLock types valued 4, 6 and 8; no member is 0, the enum default.
 */
namespace Ptl.Device
{
    public enum PtlEleLockType
    {
        P4 = 4,
        P6 = 6,
        P8 = 8
    }
}

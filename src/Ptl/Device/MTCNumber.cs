/*
 * Zero-based MTC numbers: One is 0, and All follows Four as 4.
 */
namespace Ptl.Device
{
    public enum MTCNumber
    {
        One = 0,
        Two = 1,
        Three = 2,
        Four = 3,
        All = 4,
    }
}

/*
 * MXP1O5 types: M3 is 0 and M8 is 1.
 */
namespace Ptl.Device
{
    public enum PtlMXP1O5Type
    {
        M3 = 0,
        M8 = 1
    }
}

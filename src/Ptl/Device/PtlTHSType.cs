/*
 * THS types; only P0, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlTHSType
    {
        P0 = 0,
    }
}

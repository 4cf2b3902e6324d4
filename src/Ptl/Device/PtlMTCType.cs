/*
 * MTC types; only P4, valued 4, is defined, so the default 0 is unnamed.
 */
namespace Ptl.Device
{
    public enum PtlMTCType
    {
        P4 = 4
    }
}

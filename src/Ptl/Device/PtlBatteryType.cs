/*
 * Battery types; only P0, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlBatteryType
    {
        P0 = 0
    }
}

/*
 * Periods step by 8, i.e. 0 to 3 shifted left three bits, a range that does not overlap
 * LightColor's or LightOnOffRatio's.
 */
namespace Ptl.Device.Communication.Command
{
    public enum LightOnOffPeriod
    {
        Period100 = 0,
        Period200 = 8,
        Period500 = 16,
        Period1000 = 24,
    }
}

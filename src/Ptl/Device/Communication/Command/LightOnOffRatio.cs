/*
 * Ratios are coded 0 to 7, which fits three bits and stays below LightOnOffPeriod's lowest nonzero
 * value, 8.
 */
namespace Ptl.Device.Communication.Command
{
    public enum LightOnOffRatio
    {
        RatioP1V0 = 0,
        RatioP1V1 = 1,
        RatioP1V2 = 2,
        RatioP1V5 = 3,
        RatioP1V10 = 4,
        RatioP2V1 = 5,
        RatioP5V1 = 6,
        RatioP10V1 = 7,
    }
}

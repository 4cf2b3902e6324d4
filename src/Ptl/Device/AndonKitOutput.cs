/*
 * Numbers the Andon kit outputs 1 to 5, with All set apart at 255 rather than continuing the run.
 */
namespace Ptl.Device
{
    public enum AndonKitOutput
    {
        DO1 = 1,
        DO2 = 2,
        D03 = 3,
        D04 = 4,
        DO5 = 5,
        All = 255,
    }
}

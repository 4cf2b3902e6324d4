/*
 * Output ports DO1 to DO10 map to zero-based values 0 to 9, so DO1 is 0.
 */
namespace Ptl.Device
{
    public enum OutputPortName
    {
        DO1 = 0,
        DO2 = 1,
        DO3 = 2,
        DO4 = 3,
        DO5 = 4,
        DO6 = 5,
        DO7 = 6,
        DO8 = 7,
        DO9 = 8,
        DO10 = 9
    }
}

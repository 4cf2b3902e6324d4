/*
 * Input ports DI1 to DI10 map to zero-based values 0 to 9, so DI1 is 0.
 */
namespace Ptl.Device
{
    public enum InputPortName
    {
        DI1 = 0,
        DI2 = 1,
        DI3 = 2,
        DI4 = 3,
        DI5 = 4,
        DI6 = 5,
        DI7 = 6,
        DI8 = 7,
        DI9 = 8,
        DI10 = 9
    }
}

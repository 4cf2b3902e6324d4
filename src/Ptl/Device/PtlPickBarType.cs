/*
 * PickBar types whose values equal the digit in each name, from 0 to 6.
 */
namespace Ptl.Device
{
    public enum PtlPickBarType
    {
        P0 = 0,
        P3 = 3,
        P4 = 4,
        P6 = 6,
    }
}

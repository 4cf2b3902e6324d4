/*
 * XIOPort types: P1L4 is 0, then P1 and L4 are 1 and 2.
 */
namespace Ptl.Device
{
    public enum PtlXIOPortType
    {
        P1L4 = 0,
        P1 = 1,
        L4 = 2
    }
}

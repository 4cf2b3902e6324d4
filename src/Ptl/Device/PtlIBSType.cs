/*
 * IBS types coded 0 to 2, with DO5 as 0, the enum default.
 */
namespace Ptl.Device
{
    public enum PtlIBSType
    {
        DO5 = 0,
        DI1DO4 = 1,
        DI1DO3 = 2
    }
}

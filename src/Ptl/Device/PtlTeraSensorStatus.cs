/*
 * Tera sensor transitions: ZeroToOne is 0 and OneToZero is 1.
 */
namespace Ptl.Device
{
    public enum PtlTeraSensorStatus
    {
        ZeroToOne = 0,
        OneToZero = 1
    }
}

/*
 * Andon kit types; only RS485, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlAndonKitType
    {
        RS485 = 0
    }
}

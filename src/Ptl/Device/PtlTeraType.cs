/*
 * Tera types; only A_B04002, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlTeraType
    {
        A_B04002 = 0
    }
}

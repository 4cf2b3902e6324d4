/*
 * XMatrixPort types; only Default, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlXMatrixPortType
    {
        Default = 0
    }
}

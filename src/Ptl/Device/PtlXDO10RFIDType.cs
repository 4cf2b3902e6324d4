/*
 * XDO10RFID types; only Default, valued 0, is defined.
 */
namespace Ptl.Device
{
    public enum PtlXDO10RFIDType
    {
        Default = 0
    }
}

/*
 * RFID types T1, T2 and V1, coded 0 to 2.
 */
namespace Ptl.Device
{
    public enum PtlRfidType
    {
        T1 = 0,
        T2 = 1,
        V1 = 2
    }
}

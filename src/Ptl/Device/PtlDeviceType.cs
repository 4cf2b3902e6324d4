/*
 * Device families numbered 0 to 16 without gaps. Several families have their own type enum, such
 * as Ptl900UType or PtlNFCType.
 */
namespace Ptl.Device
{
    public enum PtlDeviceType
    {
        Ptl600U = 0,
        Ptl900U = 1,
        PtlXIOPort = 2,
        PtlXMatrixPort = 3,
        PtlMXP1O5 = 4,
        PtlXDO10RFID = 5,
        PtlTera = 6,
        PtlIBS = 7,
        PtlRfid = 8,
        PtlAndonKit = 9,
        PtlMTC = 10,
        PtlTeraSensor = 11,
        PtlPickBar = 12,
        PtlBattery = 13,
        PtlEleLock = 14,
        PtlNFC = 15,
        PtlTHS = 16
    }
}

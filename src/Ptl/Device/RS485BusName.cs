/*
 * RS-485 buses Bus1 to Bus4 map to zero-based values 0 to 3.
 */
namespace Ptl.Device
{
    public enum RS485BusName
    {
        Bus1 = 0,
        Bus2 = 1,
        Bus3 = 2,
        Bus4 = 3
    }
}

/*
 * MTC input states coded 0 to 3, with None as 0.
 */
namespace Ptl.Device
{
    public enum MTCInputStatus
    {
        None = 0,
        PushOver = 1,
        BackOver = 2,
        Error = 3,
    }
}

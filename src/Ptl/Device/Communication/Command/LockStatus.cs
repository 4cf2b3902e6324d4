/*
 * Lock states, with Not valued 0 even though it is listed last.
 */
namespace Ptl.Device.Communication.Command
{
    public enum LockStatus
    {
        All = 0x01,
        Func = 0x02,
        OK = 0x03,
        Not = 0x00,
    }
}

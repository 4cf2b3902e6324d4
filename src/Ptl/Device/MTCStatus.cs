/*
 * MTC states None, Push and Back, coded 0 to 2.
 */
namespace Ptl.Device
{
    public enum MTCStatus
    {
        None = 0,
        Push = 1,
        Back = 2,
    }
}

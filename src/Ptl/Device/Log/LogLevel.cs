/*
 * Severity levels in rising order, from Debug at 0 to Error at 3.
 */
namespace Ptl.Device.Log
{
    public enum LogLevel
    {
        Debug = 0,
        Information = 1,
        Warning = 2,
        Error = 3,
    }
}

/*
 * Thread modes for events, numbered 0 to 3, with CommunicationThread as 0, the enum default.
 */
namespace Ptl.Device
{
    public enum EventThreadMode
    {
        CommunicationThread = 0,
        RandomThread = 1,
        IsolatedThread = 2,
        CurrentThread = 3
    }
}

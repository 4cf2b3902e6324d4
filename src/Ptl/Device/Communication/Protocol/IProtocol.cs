/*
 * Turns a protocol object into the bytes to send.
 */
namespace Ptl.Device.Communication.Protocol
{
    public interface IProtocol
    {
        byte[] ToSendData();
    }
}

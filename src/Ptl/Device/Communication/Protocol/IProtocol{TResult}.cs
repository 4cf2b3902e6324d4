/*
 * Adds parsing of received reply bytes into a typed result.
 */
namespace Ptl.Device.Communication.Protocol
{
    public interface IProtocol<TResult> : IProtocol
    {
        TResult FromReceivedData(byte[] data);
    }
}

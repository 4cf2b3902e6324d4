namespace Ptl.Device.Communication.Protocol.Multicast
{
    /// <summary>
    /// A protocol sent to a set of devices at the multicast address 0xf8, whose reply is parsed into TResult.
    /// </summary>
    public interface IMulticastProtocol<TResult> : IMulticastProtocol, IProtocol<TResult>
    {
    }
}

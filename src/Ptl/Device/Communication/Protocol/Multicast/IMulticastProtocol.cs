namespace Ptl.Device.Communication.Protocol.Multicast
{
    /// <summary>
    /// A protocol sent to a set of devices at the multicast address 0xf8.
    /// </summary>
    public interface IMulticastProtocol : IProtocol
    {
    }
}

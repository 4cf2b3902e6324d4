namespace Ptl.Device.Communication.Protocol.Unicast
{
    /// <summary>
    /// A protocol sent to one device address.
    /// </summary>
    public interface IUnicastProtocol : IProtocol
    {
    }
}

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// A protocol sent to every device at the broadcast address 0x00.
    /// </summary>
    public interface IBroadcastProtocol : IProtocol
    {
    }
}

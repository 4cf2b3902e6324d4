namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// A protocol sent to every device at the broadcast address 0x00, whose reply is parsed into TResult.
    /// </summary>
    public interface IBroadcastProtocol<TResult> : IBroadcastProtocol, IProtocol<TResult>
    {
    }
}

namespace Ptl.Device.Communication.Protocol.Unicast
{
    /// <summary>
    /// A protocol sent to one device address, whose reply is parsed into TResult.
    /// </summary>
    public interface IUnicastProtocol<TResult> : IUnicastProtocol, IProtocol<TResult>
    {
    }
}

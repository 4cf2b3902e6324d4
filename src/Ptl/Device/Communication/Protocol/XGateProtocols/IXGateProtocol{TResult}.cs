namespace Ptl.Device.Communication.Protocol.XGateProtocols
{
    /// <summary>
    /// A protocol sent to the XGate itself at address 0xf9, whose reply is parsed into TResult.
    /// </summary>
    public interface IXGateProtocol<TResult> : IXGateProtocol, IProtocol<TResult>
    {
    }
}

namespace Ptl.Device.Communication.Protocol.XGateProtocols
{
    /// <summary>
    /// A protocol sent to the XGate itself at address 0xf9.
    /// </summary>
    public interface IXGateProtocol : IProtocol
    {
    }
}

/*
 * Sends a fixed seven-byte status request that has no settings, and returns a new array on each
 * call.
 */
namespace StatusProtocols
{
    using System;
    using Ptl.Device.Communication.Protocol;
    using Ptl.Device.Communication.Protocol.Unicast;

    [Serializable]
    internal class StatusProtocol : IUnicastProtocol, IProtocol
    {
        public byte[] ToSendData()
        {
            return new byte[] { 
                0x10, 0, 0, 0, 0, 10, 0
             };
        }
    }
}

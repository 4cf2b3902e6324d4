/*
 * Builds a fixed five-byte unicast frame whose only variable byte, at index 2, is Address.
 */
using System;
using Ptl.Device.Communication.Protocol.Unicast;

[Serializable]
class AddressProtocol : IUnicastProtocol
{
    public byte Address { get; set; }

    public byte[] ToSendData()
    {
        return new byte[]
        {
            5,0,
            Address,255,
            0
        };
    }
}

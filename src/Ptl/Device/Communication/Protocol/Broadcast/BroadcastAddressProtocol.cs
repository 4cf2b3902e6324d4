using System;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播设置地址：05 00 address FF 00，与单播的 AddressProtocol 同一帧。
    /// </summary>
    [Serializable]
    internal class BroadcastAddressProtocol : IBroadcastProtocol
    {
        public byte Address { get; set; }

        public byte[] ToSendData()
        {
            return new byte[] { 0x05, 0x00, this.Address, 0xFF, 0x00 };
        }
    }
}

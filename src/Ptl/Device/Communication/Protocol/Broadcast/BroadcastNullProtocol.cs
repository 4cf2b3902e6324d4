using System;

namespace Ptl.Device.Communication.Protocol.Broadcast
{
    /// <summary>
    /// 广播把所有设备的地址设为 0。
    /// </summary>
    [Serializable]
    internal class BroadcastNullProtocol : BroadcastAddressProtocol
    {
    }
}
